/*
 * Reads the device's contacts through an Android Java plugin and finds which of their phone
 * numbers belong to users in AzureDatabase. Start stores the component in instance, and Init
 * starts InitInstance on it. InitInstance fetches one raw contacts string, parses it into the
 * contacts map and raises OnEndImport. It then normalizes and looks up every number in turn,
 * adding each matched user once to usersInContacts and usersInContactsIDs, and finally raises
 * OnEndProcessing. The static init flag stops the import from starting twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AzureDatabase;
using UnityEngine;
using UnityEngine.UI;

public class PhoneContacts : MonoBehaviour
{
    #region static
    /// <summary>
    /// Set when InitInstance begins rather than when it ends, so calling Init again during an
    /// import does nothing.
    /// </summary>
    public static bool init = false;
    #region Events
    //Delegate for import and processing end of contacts. These events are used to know when data are available

    public delegate void EndImport();
    public static event EndImport OnEndImport;

    public delegate void EndProcessingNumbers();
    public static event EndProcessingNumbers OnEndProcessing;
    #endregion

    #region public methods
    private static string contactsString;
    private static string[] phoneNumbers;

    public static List<string> usersInContactsIDs;
    public static List<UserData> usersInContacts;
    /// <summary>
    /// Keyed by the contact's display name; when two contacts share a name, only the first one's
    /// numbers are kept.
    /// </summary>
    public static Dictionary<string, string[]> contacts = null;
    private static DateTime startTime;
    /// <summary>
    /// Set in Start; Init dereferences it, so Init needs a PhoneContacts component that has already
    /// started.
    /// </summary>
    private static PhoneContacts instance;
    private static bool done;
    #endregion

    public static void Init()
    {
        if(!init)
            instance.StartCoroutine(instance.InitInstance());
    }

    public IEnumerator InitInstance()
    {
        startTime = DateTime.Now;
        init = true;
        // The plugin call is synchronous, so the frame blocks until the whole contacts string
        // comes back.
        InitAndroid();
        yield return ProcessContactsString();
        yield return null;
    }

    //Auto start
    void Start()
    {
        instance = this;
    }

    //Init reading process (Android native side) providing static coroutines of this class
    public void InitAndroid()
    {
        Debug.Log("Init loading contacts on Android");
        AndroidJavaClass unityPlayer = new AndroidJavaClass(@"com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass pluginClass = new AndroidJavaClass(@"com.valnevio.contactimporter.ContactImporterClass");
        // ProcessContactsString reads this as "name,number,number;name,number;...".
        contactsString = pluginClass.CallStatic<string>("GetContacts", activity);
    }

    //Processing of the string containing all of the contacts information
    private IEnumerator ProcessContactsString()
    {
        if(contacts == null)
            contacts = new Dictionary<string, string[]>();

        List<string> phones = new List<string>();

        // A trailing ";" produces an empty segment, which splits into a single element and is
        // skipped by the length check below.
        string[] contactsSplited = contactsString.Split(new char[]{';'});
        for(int i = 0; i < contactsSplited.Length; i++)
        {
            string[] contactInfos = contactsSplited[i].Split(new char[]{','});
            if(contactInfos.Length > 1)
            {
                //contactInfos[0] is the name of the contact in the phone (even if it's not unique)
                string currentContactName = contactInfos[0];

                if(!contacts.ContainsKey(currentContactName))
                {
                    // For "Ann,0612345678,07123456789" this builds a two-element array and adds
                    // both numbers to phones.
                    string[] numbersArray = new string[contactInfos.Length - 1];
                    for(int j = 1; j < contactInfos.Length; j++)
                    {
                        numbersArray[j-1] = (contactInfos[j]);
                        // phones is a flat list, so a number listed under two different names is
                        // looked up twice.
                        phones.Add(contactInfos[j]);
                    }
                    contacts.Add(currentContactName, numbersArray);
                }
            }
            // Yields at i = 0, 20, 40 and so on, spreading the parsing across frames.
            if(i % 20 == 0)
                yield return new WaitForEndOfFrame();
        }

        phoneNumbers = phones.ToArray();
        // OnEndImport fires once the contacts map is filled, before any database lookup.
        if(OnEndImport != null)
            OnEndImport();

        // Each lookup is awaited before the next one starts, so they run one after another.
        for(int i = 0; i < phoneNumbers.Length; i++)
        {
            //Processing the number
            yield return ProcessNumber(phoneNumbers[i]);
        }

        done = true;

        Debug.Log("End importing contacts (" + (DateTime.Now - startTime).TotalSeconds + " sec)");
        if(OnEndProcessing != null)
            OnEndProcessing();

        yield return null;
    }

    private IEnumerator ProcessNumber(string phoneNumber)
    {
        // Created on first use and kept across imports, so matches build up over repeated runs.
        if(usersInContacts == null)
            usersInContacts = new List<UserData>();
        if(usersInContactsIDs == null)
            usersInContactsIDs = new List<string>();
        //Numbers needs to be normalized in order to be unique. Here we're changing the number to a number in an international format (that means a number with 4 digits at first and that beggin with +33, 0033, +44 or 0033)
        string normalizedNumber = NormalizeNumber(phoneNumber);

        //Check if the number exists in the database
        yield return AzureDatabase.UsersUtilities.GetUserFromPhone(normalizedNumber);

        if(AzureDatabase.UsersUtilities.userFromPhone.ContainsKey(normalizedNumber))
        {
            string uid = AzureDatabase.UsersUtilities.userFromPhone[normalizedNumber].id;

            // Several numbers can resolve to the same user, so users are deduplicated by id.
            if(!usersInContactsIDs.Contains(uid))
            {
                UserData ud = new UserData();
                ud.LoadAzureEntry(AzureDatabase.UsersUtilities.userFromPhone[normalizedNumber]);
                usersInContacts.Add(ud);
                usersInContactsIDs.Add(uid);
            }
        }
        yield return null;
    }

    //Normalize a number to the international format
    private string NormalizeNumber(string phoneNumber)
    {
        // Returns "" for any number it doesn't recognise. "06 12 34 56 78" becomes "0612345678"
        // and then "0033612345678". "+33 (0)6 12 34 56 78" becomes "00330612345678", and the 0
        // after the prefix is dropped to give "0033612345678". "07123 456789" becomes
        // "00447123456789".
        phoneNumber = RemoveNotNumbers(phoneNumber);
        string result = string.Empty;
        // Requiring at least ten digits also keeps the four-character Substring and index 4 below
        // in range.
        if(phoneNumber.Length > 9)
        {
            if(phoneNumber.Substring(0, 2) ==  "33" || phoneNumber.Substring(0, 2) == "44")
                phoneNumber = "00" + phoneNumber;
            

            if(phoneNumber.Substring(0, 4) == "0033" || phoneNumber.Substring(0, 4) == "0044")
            {
                if(phoneNumber[4] == '0')
                {
                    result = phoneNumber.Remove(4, 1);
                }
                else 
                    result = phoneNumber;
            }
            else if(phoneNumber[0] == '0')
            {
                // An 11-digit number starting 07 is treated as UK, and a 10-digit one starting 06
                // or 07 as French; any other number starting with 0 gives "".
                if(phoneNumber[1] == '7' && phoneNumber.Length == 11)
                {
                    result = "0044" + phoneNumber.Remove(0, 1);
                }
                else if(phoneNumber.Length == 10)
                {
                    if(phoneNumber[1] == '6' || phoneNumber[1] == '7')
                    {
                        result = "0033" + phoneNumber.Remove(0, 1);
                    }
                }
            }
        }
        return result;
    }

    //Tools to remove all special characters of the string
    public static string RemoveNotNumbers(string input)
    {
        string result = input;
        int offset = 0;
        for (int i = 0; i < input.Length; i++)
        {
            int number;
            if (!int.TryParse(result[offset].ToString(), out number))
            {
                result = result.Remove(offset, 1);
            }
            else offset++;
        }
        return result;
    }
    #endregion
}
