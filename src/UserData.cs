/*
 * Holds a user's profile fields and avatar customization, filled from an Azure Users entry. It
 * also has profile-picture helpers and lookups by id in user lists. UpdateCustomization is a
 * coroutine. Online, it loads the PlayerPrefs copy when customization is empty, downloads if it is
 * still empty, and otherwise downloads again only when the server update date differs from the
 * saved one. Offline, it only falls back to PlayerPrefs. Dates are saved as "yyyy-MM-dd HH:mm:ss"
 * under id + "customizationUpdateDate", and the customization under id + "Customization".
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;


public class UserData
{
	public AzureDatabase.Users azureEntry;
	public AzureDatabase.UserStats userStats;

	public string id;
	public string firstname;
	public string lastname;
	public string username;
	public string phoneNumber;
	public string deviceid;
    public string onesignalid;
	public string pushid;

	public DateTime customizationUpdateDate;
	public AvatarCustomization customization;

    /// <summary>
    /// startDate and isUpdating let an overlapping UpdateCustomization call wait for the running
    /// one instead of starting a second download at once.
    /// </summary>
    private DateTime startDate = new DateTime();
    private float timeOut = 1.5f; // max duration of updating function 
    private bool isUpdating = false;


	/// <summary>
	/// Every constructor sets the strings to empty, not null, so id-based PlayerPrefs keys and file
	/// paths can be built on a fresh user.
	/// </summary>
	public UserData()
	{
		id = string.Empty;
		firstname = string.Empty;
		lastname = string.Empty;
		username = string.Empty;
		phoneNumber = string.Empty;
		deviceid = string.Empty;
        onesignalid = string.Empty;
        pushid = string.Empty;
	    customization = new AvatarCustomization();
	}

	public UserData(string _id)
	{
		id = _id;
		firstname = string.Empty;
		lastname = string.Empty;
		username = string.Empty;
		phoneNumber = string.Empty;
		deviceid = string.Empty;
        onesignalid = string.Empty;
        pushid = string.Empty;
		customization = new AvatarCustomization();
	}

	public UserData(string _id, string _firstname)
	{
		id = _id;
		firstname = _firstname;
		lastname = string.Empty;
		username = string.Empty;
		phoneNumber = string.Empty;
		deviceid = string.Empty;
        onesignalid = string.Empty;
        pushid = string.Empty;
		customization = new AvatarCustomization();
	}



	/// <summary>
	/// Replaces every profile field with the entry's values and keeps the entry itself in
	/// azureEntry.
	/// </summary>
	public void LoadAzureEntry (AzureDatabase.Users _azureEntry)
	{
		azureEntry = _azureEntry;
		id = _azureEntry.id;
		username = _azureEntry.username;
		firstname = _azureEntry.firstname;
		lastname = _azureEntry.lastname;
		phoneNumber = _azureEntry.phonenumber;
		deviceid = _azureEntry.deviceid;
        onesignalid = _azureEntry.onesignalid;
        pushid = _azureEntry.pushid;
	}


    /// <summary>
    /// Asks PPsManager to refresh the picture for this id. It then returns whatever is at
    /// persistentDataPath/id.jpg when the check runs, or null if there is no file.
    /// </summary>
    public Texture2D getPP()
    {
        PPsManager.StartUpdatePP(id);
        if (File.Exists(Application.persistentDataPath + "/" + id + ".jpg"))
        {
            // LoadImage replaces the starting 128×128 size with the image's own dimensions.
            Texture2D filePP = new Texture2D(128, 128);
            filePP.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/" + id + ".jpg"));
            return filePP;
        }
        return null;
    }

    /// <summary>
    /// Returns an empty string, not null, when no picture file exists.
    /// </summary>
    public string GetPPFilePath()
    {
        if(File.Exists(Application.persistentDataPath + "/" + id + ".jpg"))
        {
            return Application.persistentDataPath + "/" + id + ".jpg";
        }
        else
        {
            return string.Empty;
        }
    }


	

    public IEnumerator UpdateCustomization()
    {
        // A second call polls every frame while the first one runs. With timeOut 1.5, if the first
        // call started at 0 s and is still marked running at 1.6 s, the waiter clears isUpdating
        // and runs a full update of its own.
        if (isUpdating)
        {
            while (isUpdating)
            {
                if (((TimeSpan)(DateTime.Now - startDate)).TotalSeconds < timeOut)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    isUpdating = false;
                    yield return UpdateCustomization();
                }
            }
            yield return null;
        }
        else
        {
            if (InternetConnection.connected)
            {
                startDate = DateTime.Now;
                isUpdating = true;
                // Her customization is empty => we probably just open the app, we try to get the customization from player pref and if it isn't possible
                // from the Azure Database
                if (customization.empty && LoadUpdateDateFromPlayerPrefs())
                {
                    LoadCustomizationFromPlayerPrefs();
                }
                // Also reached when PlayerPrefs held no copy. The date is fetched and saved before
                // the customization.
                if (customization.empty)
                {
                    yield return GetAndWriteCustomizationDate();
                    yield return GetAndWriteCustomization();
                }
                else
                {
                    // Here we know the customization is up to date because we just launched the app, and its not empty => we just need to check if it has been changed since the last time it was downloaded and stored in player pref (in the last session)
                    yield return AzureDatabase.CustomizationUtilities.GetCustomization(id);
                    var dbCustomizationDateString = AzureDatabase.CustomizationUtilities.customizationFromId[id].updateDate;
                    DateTime dbCustomizationDate;
                    // A failed parse leaves DateTime.MinValue, which differs from any saved date
                    // and so triggers a download.
                    DateTime.TryParseExact(dbCustomizationDateString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dbCustomizationDate);
                    if (dbCustomizationDate != customizationUpdateDate)
                    {
                        customizationUpdateDate = dbCustomizationDate;
                        WriteUpdateDateInPlayerPrefs();
                        yield return GetAndWriteCustomization();
                    }

                }
            }
            else
            {
                if (customization.empty && LoadUpdateDateFromPlayerPrefs())
                {
                    LoadCustomizationFromPlayerPrefs();
                }
            }
            // Cleared on every path, online or off, so the next call does not wait for the
            // timeout.
            isUpdating = false;
        }
    }

    // Load customizationUpdateDate from player prefs and return if it was correctly loaded
    public bool LoadUpdateDateFromPlayerPrefs()
    {
        // A missing key reads as an empty string and fails to parse, so this returns false for a
        // user never saved on this device.
        if (!DateTime.TryParseExact(PlayerPrefs.GetString(id.ToString() + "customizationUpdateDate"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out customizationUpdateDate))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public void LoadCustomizationFromPlayerPrefs()
    {
        customization.LoadFromPlayerPrefs(id.ToString() + "Customization");
    }

    public IEnumerator GetAndWriteCustomizationDate()
    {
        yield return AzureDatabase.CustomizationUtilities.GetCustomization(id);
        // Without a server date, the current customizationUpdateDate is kept and still written.
        // For a new user that value is DateTime.MinValue.
        if (AzureDatabase.CustomizationUtilities.customizationFromId.ContainsKey(id) && !string.IsNullOrEmpty(AzureDatabase.CustomizationUtilities.customizationFromId[id].updateDate))
        {
            DateTime.TryParseExact(AzureDatabase.CustomizationUtilities.customizationFromId[id].updateDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out customizationUpdateDate);
        }
        WriteUpdateDateInPlayerPrefs();        
        yield return null;
    }

    public IEnumerator GetAndWriteCustomization()
    {
        yield return AzureDatabase.CustomizationUtilities.GetCustomization(id);
        // The customization field keeps the same object, and Copy fills it from the downloaded
        // entry.
        customization.Copy(AzureDatabase.CustomizationUtilities.customizationFromId[id]);
        customization.WriteInPlayerPrefs(id.ToString() + "Customization");
        yield return null;
    }

    private void WriteUpdateDateInPlayerPrefs()
    {
        PlayerPrefs.SetString(id.ToString() + "customizationUpdateDate", customizationUpdateDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
    }


    /// <summary>
    /// Linear scan by id. A null list counts as not containing the id.
    /// </summary>
    public static bool ListContains(List<UserData> list, string _id)
	{
		if (list != null)
		{
			foreach (var user in (list))
			{
				if (user.id == _id)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Removes every entry with the id. They are collected first because removing inside foreach
	/// would break the enumeration. A null list leaves toRemove empty, so nothing is removed.
	/// </summary>
	public static void RemoveUser(List<UserData> list, string _id)
	{
		List<UserData> toRemove = new List<UserData>();
		if (list != null)
		{
			foreach (var user in list)
			{
				if (user.id == _id)
				{
					toRemove.Add(user);
				}
			}
		}
		foreach (var user in toRemove)
		{
			list.Remove(user);
		}
	}
}
