/*
 * Keeps a queue of PP IDs and refreshes each one's picture in persistentDataPath as ID.jpg.
 * StartUpdatePP enqueues IDs, and ProcessQueue, a coroutine that loops without end, hands them one
 * by one to UpdatePP. UpdatePP fetches the remote customization's updateDate and compares it with
 * the date stored in updateDates and with the exist list of jpg files on disk. It downloads and
 * writes the picture only when the date differs or the file is missing. Dates are saved to
 * PlayerPrefs after each write and read back by LoadFromPlayerPrefs, and Init runs lazily on the
 * first StartUpdatePP or ProcessQueue call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;

public static class PPsManager
{
    #region static
    //Queue of the names of the PP that should be update (with DB)
    public static List<string> queue = null;

    //List of the names of the already updated PP
    public static List<string> done;

    //Public variable indicating if an update is occurring
    public static bool isUpdating = false;

    /// <summary>
    /// Maps a PP ID to the updateDate of its saved jpg; UpdatePP stores an empty string for an ID
    /// the first time it sees it, before any download.
    /// </summary>
    public static Dictionary<string, string> updateDates = null;

    /// <summary>
    /// IDs that have a jpg on disk; Init rebuilds it from a directory scan and UpdatePP adds each
    /// newly written file.
    /// </summary>
    public static List<string> exist = null;

    /// <summary>
    /// Set at the start of Init, so the lazy checks run Init at most once while the static state
    /// lives.
    /// </summary>
    private static bool init = false;

    #region public methods
    private static void Init()
    {
        init = true;
        if(queue == null)
            queue = new List<string>();
        if(done == null)
            done = new List<string>();

        if(updateDates == null)
            updateDates = new Dictionary<string, string>();

        // Unlike the other collections this one is always recreated, because it has to match the
        // files currently on disk.
        exist = new List<string>();

        DirectoryInfo d = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] infos = d.GetFiles();
        foreach(FileInfo f in infos)
        {
            // Extension includes the dot and the comparison is case-sensitive, so only lowercase
            // ".jpg" files count.
            if(f.Extension == ".jpg")
            {
                // For "42.jpg" this gives the ID "42".
                string id = f.Name.Replace(f.Extension, string.Empty);
                if(!exist.Contains(id))
                    exist.Add(id);
            }
        }
    }

    //Append a PP in the queue to be updated
    //Avoid doublons
    public static void StartUpdatePP(string ID)
    {
        if(!init)
            Init();

        // Once an ID has been moved to done, it is rejected here for as long as the static lists
        // live, even if its remote picture changes later.
        if (!queue.Contains(ID) && !done.Contains(ID) && !string.IsNullOrEmpty(ID))
        {
            queue.Add(ID);
        }
    }

    /// <summary>
    /// Becomes true when ProcessQueue starts; nothing in this class sets it back to false.
    /// </summary>
    public static bool isProcessing = false;
    //Handle the update of all of the PP in the queue
    public static IEnumerator ProcessQueue()
    {
        if(!init)
            Init();

        isProcessing = true;
        // The loop has no exit, so the coroutine runs until whatever started it stops it.
        while (true)
        {
            if(queue.Count > 0)
                Debug.Log("Queue : " + queue.Count);
            
            if (!isUpdating && queue != null && queue.Count > 0)
            {
                string id = queue[0];
                // The ID goes to done before the download, so a failed fetch is not queued again
                // through StartUpdatePP.
                done.Add(queue[0]);
                queue.RemoveAt(0);
                // Yielding the nested enumerator makes this loop wait until UpdatePP finishes, so
                // only one picture is handled at a time.
                yield return UpdatePP(id);
            }
            // At most one ID is started per frame.
            yield return new WaitForEndOfFrame();
        }
    }
    #endregion

    #region private methods

    private static int nbUpdating = 0;
    //Coroutine that handle updating a PP in the DB
    private static IEnumerator UpdatePP(string idString)
    {
        isUpdating = true;

        //Before anything, ckeck the local and remote update date
        //Getting local update date.
        string updateDate = "";
        if (updateDates.ContainsKey(idString))
        {
            updateDate = updateDates[idString];
        }
        else
        {
            updateDate = "";
            updateDates.Add(idString, updateDate);
        }

        //Getting remote update date
        yield return AzureDatabase.CustomizationUtilities.GetCustomization(idString);

        if(AzureDatabase.CustomizationUtilities.customizationFromId.ContainsKey(idString))
        {
            // A stored date of "" differs from any non-empty remote date, so an ID seen for the
            // first time is downloaded; a missing file forces a download even when the dates
            // match.
            if(updateDate != AzureDatabase.CustomizationUtilities.customizationFromId[idString].updateDate ||
                !exist.Contains(idString))
            {
                // Getting PP from DB
                yield return AzureDatabase.UsersUtilities.GetPP(idString);

                //PP saving
                if(AzureDatabase.UsersUtilities.dowloadedPPs.ContainsKey(idString))
                {
                    // Overwrites any existing file for the ID with a fresh JPG encoding of the
                    // downloaded texture.
                    File.WriteAllBytes(Application.persistentDataPath + "/" +
                        idString + ".jpg", AzureDatabase.UsersUtilities.dowloadedPPs[idString].EncodeToJPG());
                    
                    if(!exist.Contains(idString))
                        exist.Add(idString);
                    // The date is recorded only after a successful write, so a failed download
                    // leaves the previous date in place.
                    updateDates[idString] = AzureDatabase.CustomizationUtilities.customizationFromId[idString].updateDate;
                    WriteInPlayerPrefs();
                }
            }
        }
        // isUpdating is cleared one frame after the work ends.
        yield return null;
        isUpdating = false;
    }


    #region PlayerPrefs
    /// <summary>
    /// Replaces updateDates completely, dropping any entries held in memory, with the pairs written
    /// by WriteInPlayerPrefs.
    /// </summary>
    public static void LoadFromPlayerPrefs()
    {
        updateDates = new Dictionary<string, string>();
        // A missing key yields an empty string, and so an empty map.
        string[] allPPs = PlayerPrefs.GetString("updateDates").Split(new char[]{';'},
            System.StringSplitOptions.RemoveEmptyEntries);

        for(int i = 0; i < allPPs.Length; i++)
        {
            string[] toAdd = allPPs[i].Split(new char[]{','},
                    System.StringSplitOptions.RemoveEmptyEntries);

            // For the entry "a,d" the ID a gets date d; for "a," the comma split leaves only "a",
            // which is stored with an empty date. If an ID repeats, its last entry wins.
            if(toAdd.Length > 1)
            {
                if(!updateDates.ContainsKey(toAdd[0]))
                {
                    updateDates.Add(toAdd[0], toAdd[1]);
                }
                else
                {
                    updateDates[toAdd[0]] = toAdd[1];
                }
            }
            else
            {
                if(!updateDates.ContainsKey(toAdd[0]))
                {
                    updateDates.Add(toAdd[0], string.Empty);
                }
                else
                {
                    updateDates[toAdd[0]] = string.Empty;
                }
            }
        }
    }
    /// <summary>
    /// Serializes updateDates twice: for entries a and b, "IDs" gets "a;b;" and "updateDates" gets
    /// "a,d1;b,d2;".
    /// </summary>
    private static void WriteInPlayerPrefs()
    {
        string ids = string.Empty;
        string updateDatesString = string.Empty;

        string[] currentKeys = updateDates.Keys.ToArray();
        foreach(string s in currentKeys)
        {
            ids += s + ';';
            updateDatesString += s + ',' + updateDates[s] + ';';
        }

        PlayerPrefs.SetString("IDs", ids);
        PlayerPrefs.SetString("updateDates", updateDatesString);
    }
    #endregion

    #endregion
    #endregion
}
