/*
 * Saves and refreshes user customizations through coroutines, and keeps a queue of users whose
 * customization still has to reach the database. Init must run first. It creates the per-user
 * isUpdating and isSaving flags and rebuilds the queue from a comma-separated id list in
 * PlayerPrefs. It then flushes the queue right away when online, and again on each reconnection. A
 * save uploads a profile picture when a path exists, writes the customization row, passes the
 * gender to two analytics wrappers and caches the customization locally under the user id plus
 * "Customization".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AzureDatabase;

public class CustomizationUpdater : MonoBehaviour
{
    public Dictionary<string, bool> isUpdating;
    public Dictionary<string, bool> isSaving;
    public List<UserData> toSave;
    public void Init()
    {
        isUpdating = new Dictionary<string, bool>();
        isSaving = new Dictionary<string, bool>();
        toSave = new List<UserData>();
        LoadToSaveFromPlayerPrefs();
        if (InternetConnection.connected)
        {
            SaveToSave();
        }
        InternetConnection.OnInternetConnectionFound += SaveToSave;
    }
    public void StartUpdateCustomization(UserData user)
    {
        if (!isUpdating.ContainsKey(user.id))
        {
            isUpdating.Add(user.id, true);
        }
        else
        {
            isUpdating[user.id] = true;
        }
        StartCoroutine(UpdateCustomization(user));
    }
    IEnumerator UpdateCustomization(UserData user)
    {
        if (!isUpdating.ContainsKey(user.id))
        {
            isUpdating.Add(user.id, true);
        }
        else
        {
            isUpdating[user.id] = true;
        }
        yield return user.UpdateCustomization();
        // Reset as soon as the awaited update finishes; no result of the update is checked here.
        isUpdating[user.id] = false;
    }
    public void StartSaveCustomization(UserData user)
    {
        if (!isSaving.ContainsKey(user.id))
        {
            isSaving.Add(user.id, true);
        }
        else
        {
            isSaving[user.id] = true;
        }
        StartCoroutine(SaveCustomization(user));
    }
    IEnumerator SaveCustomization(UserData user)
    {
        string ppFilePath = user.GetPPFilePath();
        if (!string.IsNullOrEmpty(ppFilePath))
        {
            // The picture upload runs only when a local path exists, and it finishes before the
            // customization row is written.
            yield return UsersUtilities.UploadPP(user.id, ppFilePath);
        }
        yield return CustomizationUtilities.InsertOrUpdateCustomization(user);
        ValnevioAnalytics.SetGender(user.customization.gender);
        ValnevioAmplitude.SetGender(user.customization.gender);
        // The local copy is written whether or not the database save succeeded.
        user.customization.WriteInPlayerPrefs(user.id + "Customization");
        // A queued user leaves the stored queue only once the row is saved, so a save cut short
        // is sent again at the next connection or start.
        if (CustomizationUtilities.saved && toSave.Remove(user))
        {
            WriteToSaveInPlayerPrefs();
        }
        // Cleared even when the save failed, so isSaving only tells whether a save is still in
        // flight.
        isSaving[user.id] = false;
    }
    public void AddUserToSave(UserData user)
    {
        // Duplicates are kept out of the queue, but the customization and the id list are written
        // to PlayerPrefs on every call.
        if (!toSave.Contains(user))
        {
            toSave.Add(user);
        }
        user.customization.WriteInPlayerPrefs(user.id + "Customization");
        WriteToSaveInPlayerPrefs();
    }
    private void SaveToSave()
    {
        // Starts one coroutine per queued user without waiting, so the saves run side by side.
        foreach (UserData user in toSave)
        {
            StartSaveCustomization(user);
        }
        // Each save takes its user off the queue when it succeeds.
    }
    private void WriteToSaveInPlayerPrefs()
    {
        string toSaveStr = string.Empty;
        foreach (UserData user in toSave)
        {
            // Ids a and b give "a,b," with a trailing comma; an empty queue stores an empty
            // string.
            toSaveStr += user.id + ",";
        }
        PlayerPrefs.SetString("UsersToSave", toSaveStr);
    }
    private void LoadToSaveFromPlayerPrefs()
    {
        string toSaveStr = PlayerPrefs.GetString("UsersToSave");

        Debug.Log("LoadToSaveFromPlayerPrefs : " + toSaveStr);
        // Splitting "a,b," also yields a trailing empty entry. Ids that match neither the current
        // user nor a known friend are dropped. Each match goes through AddUserToSave, which writes
        // the list back to PlayerPrefs.
        foreach (string userId in toSaveStr.Split(','))
        {
            if (userId == Temp.me.id)
            {
                AddUserToSave(Temp.me);
            }
            else if (Friends.IsAFriend(userId))
            {
                AddUserToSave(Friends.GetFriend(userId));
            }

        }
    }
    void OnDestroy()
    {
        // The event belongs to the type, so it is unsubscribed here to stop it calling into a
        // destroyed component.
        InternetConnection.OnInternetConnectionFound -= SaveToSave;
    }
}
