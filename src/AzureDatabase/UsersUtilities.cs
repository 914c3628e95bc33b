/*
 * Wraps user-table access in Unity coroutines that a caller yields on or starts through
 * AzureService.instance. Each request starts through AzureDatabaseUtilities, then the coroutine
 * polls once per frame until a completion flag flips. Results land in static dictionaries keyed by
 * id, phone number, username, device id or onesignal id, so later calls with a cached key skip the
 * query. Update paths load the user through GetUser, edit fields on the cached object, then write
 * it back. GetUserOrImportFromOVH fills a missing phone-number entry from
 * OVHDatabase.OVHDatabaseUtilities, then copies the picture and customization across.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity3dAzure.StorageServices;

namespace AzureDatabase
{
    public class UsersUtilities
    {
        static AzureServicesForUnity.Shared.QueryHelpers.Other.EasyTableQueryHelper<Users> queryHelper; 

        /// <summary>
        /// Threshold for new ids: while the highest stored id is below it, CreateNewUser assigns
        /// this value itself, as traced in that method.
        /// </summary>
        static int ovhMaximum = 100000;

        /// <summary>
        /// Set by CreateNewUser's insert callback only on success, and reset to false before each
        /// insert, so callers read it after that coroutine ends.
        /// </summary>
        public static bool newUserCreated = false;

        /// <summary>
        /// Written by GetMaxID: -1 while the request runs, then the parsed id, or 0 when parsing
        /// fails, since int.TryParse writes 0 on failure.
        /// </summary>
        public static int maxid = 0;

        /// <summary>
        /// Filled by GetUser and read by every Update coroutine right after GetUser returns, so
        /// edits go onto the cached object.
        /// </summary>
        public static Dictionary<string, Users> userFromId;

        static bool deleteDone = true;

        /// <summary>
        /// Set after each uncached GetUserFromPhone query: true when the filtered selection
        /// returned null, false otherwise; GetUserOrImportFromOVH retries while it is true.
        /// </summary>
        public static bool getUserFromPhoneError = false;
        /// <summary>
        /// Keyed by the record's phonenumber field and filled by GetUser, GetUserFromPhone and the
        /// import path.
        /// </summary>
        public static Dictionary<string, Users> userFromPhone;

        public static Dictionary<string, Users> userFromUsername;

        public static Dictionary<string, Users> userFromDeviceID;

        public static Dictionary<string, Users> userFromOnesignalID;

        /// <summary>
        /// Result of the last SearchUsers call; null while it runs and when the selection returned
        /// null.
        /// </summary>
        public static Users[] searchResults;

        /// <summary>
        /// True while an image upload is in flight; only UploadPPCompteted, the blob service
        /// callback, clears it.
        /// </summary>
        static bool isUploadingPP = false;
        /// <summary>
        /// Picture textures keyed by user id; GetPP replaces an existing entry on each successful
        /// download.
        /// </summary>
        public static Dictionary<string, Texture2D> dowloadedPPs;

        public static IEnumerator CreateNewUser(Users user)
        {
            // Refreshes maxid before the new id is chosen.
            yield return GetMaxID();

            // Worked case: maxid 42 gives id "100000"; maxid 100250 gives "100251". A failed
            // GetMaxID leaves maxid at 0, so the first branch applies.
            if (ovhMaximum > maxid)
            {
                user.id = ovhMaximum.ToString();
            }
            else
            {
                user.id = (maxid + 1).ToString();
            }

            bool insertDone = false;
            // Cleared before the insert so a value left by an earlier call cannot be read as this
            // call's success.
            newUserCreated = false;
            AzureDatabaseUtilities.InsertEntryWithResult<Users>(user, (bool success) =>
            {
                insertDone = true;

                if (success)
                {
                    newUserCreated = true;
                }
            });

            // Polls once per frame because the insert reports back through a callback, not a
            // yieldable object.
            while (!insertDone)
            {
                yield return new WaitForEndOfFrame();
            }

            // The default customization is written only when the user row was inserted, so a
            // failed insert leaves none behind.
            if (newUserCreated)
            {
                // Create a new customization
                Customization newCustomization = new Customization(user.id);
                newCustomization.updateDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                newCustomization.gender = "M";
                newCustomization.hairs = "MHCourt";
                newCustomization.top = "MTTshirt";
                newCustomization.pants = "MPPants";
                newCustomization.shoes = "MSVans";
                newCustomization.beard = "MANothing";
                newCustomization.glasses = "MGNothing";
                // Colour strings hold four comma-separated components between 0 and 1.
                newCustomization.skinColor = "1.00,1.00,1.00,1.00";
                newCustomization.hairsColor = ".32,.22,.11,1.00";
                newCustomization.topColor = ".34,.49,.93,1.00";
                newCustomization.pantsColor = ".00,.00,.00,1.00";
                newCustomization.shoesColor = ".36,.49,.93,1.00";
                newCustomization.beardColor = ".00,.00,.00,1.00";
                newCustomization.glassesColor = ".00,.00,.00,1.00";

                yield return CustomizationUtilities.InsertCustomization(newCustomization);
            }

            yield return null;
        }

        /// <summary>
        /// Waits only for the callback; the success value is not kept, and no id or customization
        /// is set up here.
        /// </summary>
        public static IEnumerator InsertUser(Users user)
        {
            Debug.Log("Insert user into Azure db");

            bool insertDone = false;
            AzureDatabaseUtilities.InsertEntryWithResult<Users>(user, (bool success) =>
            {
                insertDone = true;
            });

            while (!insertDone)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        public static IEnumerator GetMaxID()
        {
            // -1 marks the request as in progress until the response is parsed.
            maxid = -1;

            WWW www = new WWW("http://backend.example/api/GetMaxID");
            yield return www;

            // The body goes through PhoneContacts.RemoveNotNumbers before parsing; an empty or
            // unparsable result leaves maxid at 0.
            string maxIdString = PhoneContacts.RemoveNotNumbers(www.text);
            int.TryParse(maxIdString, out maxid);

            Debug.Log("Max id : " + www.text);

            yield return null;
        }

        /// <summary>
        /// Entry point for callers outside a coroutine; the coroutine runs on the AzureService
        /// singleton and nothing waits for it.
        /// </summary>
        public static void StartUpdateIDs(string id, string deviceid, string onesignalid, string pushid)
        {
            AzureService.instance.StartCoroutine(UpdateIDs(id, deviceid, onesignalid, pushid));
        }

        /// <summary>
        /// Sets device, onesignal and push ids in one write instead of three round trips through
        /// the single-field updaters.
        /// </summary>
        public static IEnumerator UpdateIDs(string id, string deviceid, string onesignalid, string pushid)
        {
            yield return GetUser(id);
            // GetUser skips the query when the id is already cached, so the edits go onto that
            // cached object, which stays in userFromId after the write.
            Users user = userFromId[id];
            user.deviceid = deviceid;
            user.onesignalid = onesignalid;
            user.pushid = pushid;
            yield return UpdateUser(user);

            yield return null;
        }

        public static void StartUpdateDeviceID(string id, string deviceid)
        {
            // Same fire-and-forget pattern as StartUpdateIDs, for the device id alone.
            AzureService.instance.StartCoroutine(UpdateDeviceID(id, deviceid));
        }

        public static IEnumerator UpdateDeviceID(string id, string deviceid)
        {
            yield return GetUser(id);
            Users user = userFromId[id];
            user.deviceid = deviceid;
            yield return UpdateUser(user);

            yield return null;
        }

        /// <summary>
        /// Same load, edit and write steps as UpdateDeviceID, for the push id.
        /// </summary>
        static IEnumerator UpdatePushID(string id, string pushid)
        {
            yield return GetUser(id);
            Users user = userFromId[id];
            user.pushid = pushid;
            yield return UpdateUser(user);

            yield return null;
        }

        static IEnumerator UpdateOneSignalID(string id, string onesignalid)
        {
            yield return GetUser(id);
            Users user = userFromId[id];
            user.onesignalid = onesignalid;
            yield return UpdateUser(user);

            yield return null;
        }

        /// <summary>
        /// Same steps again for the app version field.
        /// </summary>
        static IEnumerator UpdateAppVersion(string id, string appversion)
        {
            yield return GetUser(id);
            Users user = userFromId[id];
            user.appversion = appversion;
            yield return UpdateUser(user);

            yield return null;
        }

        static IEnumerator UpdateUser(Users user)
        {
            // On Android, or in the editor when AzureService.simulateAndroid is set, the record is
            // replaced by a delete followed by an insert; the delete finishes before the insert
            // starts.
            if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.isEditor && AzureService.simulateAndroid)
            {
                yield return DeleteUser(user.id);
                yield return InsertUser(user);
            }
            else
            {
                // Other platforms update in place and wait for the callback; the success value is
                // not kept.
                bool updateDone = false;
                AzureDatabaseUtilities.UpdateEntryWithResult<Users>(user, (bool success) =>
                {
                    updateDone = true;
                });

                while (!updateDone)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            yield return null;
        }

        public static IEnumerator DeleteUser(string id)
        {
            // Unlike the other waits, this completion flag is a static field, so every DeleteUser
            // call shares it.
            deleteDone = false;
            AzureDatabaseUtilities.DeleteEntryWithResult<Users>(id, (bool success) =>
            {
                deleteDone = true;
            });

            while (!deleteDone)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        public static IEnumerator GetUser(string id)
        {
            bool selectDone = false;

            // Both caches are created here because the select callback writes to each.
            if (userFromId == null)
            {
                userFromId = new Dictionary<string, Users>();
            }

            if(userFromPhone == null)
            {
                userFromPhone = new Dictionary<string, Users>();
            }

            // Only an uncached id triggers a query; a cached entry is returned as it is, however
            // old.
            if (!userFromId.ContainsKey(id))
            {
                AzureDatabaseUtilities.SelectByIDWithResult<Users>(id, delegate (Users result)
                {
                    selectDone = true;
                    
                    // The key is checked again inside the callback because another GetUser for the
                    // same id may have filled it while this request was pending.
                    if(!userFromId.ContainsKey(id))
                    {
                        userFromId.Add(id, result);
                    }
                    else
                    {
                        userFromId[id] = result;
                    }

                    // The same record is also indexed by its phone number, so a later
                    // GetUserFromPhone for that number needs no query.
                    if (!userFromPhone.ContainsKey(result.phonenumber))
                    {
                        userFromPhone.Add(result.phonenumber, result);
                    }
                    else
                    {
                        userFromPhone[result.phonenumber] = result;
                    }
                });

                while (!selectDone)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            yield return null;
        }

        public static IEnumerator GetUserFromPhone(string phoneNumber)
        {
            if (userFromPhone == null)
            {
                userFromPhone = new Dictionary<string, Users>();
            }

            if (!userFromPhone.ContainsKey(phoneNumber))
            {
                // Results arrive through the shared AzureDatabaseUtilities fields
                // filteredSelectionDone and filteredSelectionResult, not through a callback.
                AzureDatabaseUtilities.SelectFiltered<Users>(x => x.phonenumber == phoneNumber);

                while (!AzureDatabaseUtilities.filteredSelectionDone)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (AzureDatabaseUtilities.filteredSelectionResult != null)
                {
                    getUserFromPhoneError = false;
                    if (AzureServicesForUnity.Shared.Globals.DebugFlag)
                    {
                        Debug.Log("AzureDatabaseUtilities.filteredSelectionResult != null");
                    }

                    // The as cast yields null if the result is not a Users array.
                    Users[] users = AzureDatabaseUtilities.filteredSelectionResult as Users[];

                    // Duplicates are only logged and an empty array caches nothing, so callers
                    // check userFromPhone afterwards to learn whether the number exists.
                    if (users.Length > 1)
                    {
                        Debug.LogError("More than one user with phone : " + phoneNumber);
                    }
                    else if (users.Length == 1)
                    {
                        if (!userFromPhone.ContainsKey(users[0].phonenumber))
                        {
                            userFromPhone.Add(users[0].phonenumber, users[0]);
                        }
                        else
                        {
                            userFromPhone[users[0].phonenumber] = users[0];
                        }
                    }
                }
                else
                {
                    getUserFromPhoneError = true;
                    if (AzureServicesForUnity.Shared.Globals.DebugFlag)
                    {
                        Debug.Log("AzureDatabaseUtilities.filteredSelectionResult == null");
                    }
                }
            }

            yield return null;
        }

        public static IEnumerator GetUserFromUsername(string username)
        {
            if (userFromUsername == null)
            {
                userFromUsername = new Dictionary<string, Users>();
            }

            if (!userFromUsername.ContainsKey(username))
            {
                // Same flow as GetUserFromPhone, keyed by username, but no error flag is set when
                // the result is null.
                AzureDatabaseUtilities.SelectFiltered<Users>(x => x.username == username);

                while (!AzureDatabaseUtilities.filteredSelectionDone)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (AzureDatabaseUtilities.filteredSelectionResult != null)
                {
                    Users[] users = AzureDatabaseUtilities.filteredSelectionResult as Users[];

                    if (users.Length > 1)
                    {
                        Debug.LogError("More than one user with username : " + username);
                    }
                    else if (users.Length == 1)
                    {
                        if (!userFromUsername.ContainsKey(users[0].username))
                        {
                            userFromUsername.Add(users[0].username, users[0]);
                        }
                        else
                        {
                            userFromUsername[users[0].username] = users[0];
                        }
                    }
                }
            }

            yield return null;
        }

        public static IEnumerator GetUserFromDeviceID(string deviceid)
        {
            if (userFromDeviceID == null)
            {
                userFromDeviceID = new Dictionary<string, Users>();
            }

            if (!userFromDeviceID.ContainsKey(deviceid))
            {
                // Same flow again, keyed by device id.
                AzureDatabaseUtilities.SelectFiltered<Users>(x => x.deviceid == deviceid);

                while (!AzureDatabaseUtilities.filteredSelectionDone)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (AzureDatabaseUtilities.filteredSelectionResult != null)
                {
                    Users[] users = AzureDatabaseUtilities.filteredSelectionResult as Users[];

                    if (users.Length > 1)
                    {
                        Debug.LogError("More than one user with deviceid : " + deviceid);
                    }
                    else if (users.Length == 1)
                    {
                        if (!userFromDeviceID.ContainsKey(users[0].deviceid))
                        {
                            userFromDeviceID.Add(users[0].deviceid, users[0]);
                        }
                        else
                        {
                            userFromDeviceID[users[0].deviceid] = users[0];
                        }
                    }
                }
            }

            yield return null;
        }

        public static IEnumerator GetUserFromOnesignalID(string onesignalid)
        {
            if (userFromOnesignalID == null)
            {
                userFromOnesignalID = new Dictionary<string, Users>();
            }

            if (!userFromOnesignalID.ContainsKey(onesignalid))
            {
                AzureDatabaseUtilities.SelectFiltered<Users>(x => x.onesignalid == onesignalid);

                while (!AzureDatabaseUtilities.filteredSelectionDone)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (AzureDatabaseUtilities.filteredSelectionResult != null)
                {
                    Users[] users = AzureDatabaseUtilities.filteredSelectionResult as Users[];

                    if (users.Length > 1)
                    {
                        // Collects every matching id into a list for the log; ids 7 and 9 give
                        // "7,9,".
                        string ids = string.Empty;
                        foreach (var user in users)
                        {
                            ids += user.id + ",";
                        }

                        Debug.LogError("More than one user with onesignalid : " + onesignalid + '\n' + ids);
                    }
                    else if (users.Length == 1)
                    {
                        if (!userFromOnesignalID.ContainsKey(users[0].onesignalid))
                        {
                            userFromOnesignalID.Add(users[0].onesignalid, users[0]);
                        }
                        else
                        {
                            userFromOnesignalID[users[0].onesignalid] = users[0];
                        }
                    }
                }
            }

            yield return null;
        }

        public static IEnumerator GetUserOrImportFromOVH(string phonenumber)
        {
            yield return GetUserFromPhone(phonenumber);

            // Repeats the query one frame apart for as long as the selection keeps returning null;
            // there is no retry limit.
            while (getUserFromPhoneError)
            {
                yield return new WaitForEndOfFrame();
                yield return GetUserFromPhone(phonenumber);
            }

            // A number still absent here matched no user, so an import is attempted.
            if (!userFromPhone.ContainsKey(phonenumber))
            {
                if (AzureServicesForUnity.Shared.Globals.DebugFlag)
                {
                    Debug.Log(phonenumber + " is unknown, trying to import it from OVH Database");
                }

                yield return OVHDatabase.OVHDatabaseUtilities.GetUser(phonenumber);

                // The row is a string array read by position: 0 id, 1 username, 2 first name, 3
                // last name; an empty id means no usable row.
                if (OVHDatabase.OVHDatabaseUtilities.users.ContainsKey(phonenumber) && !string.IsNullOrEmpty(OVHDatabase.OVHDatabaseUtilities.users[phonenumber][0]))
                {
                    Debug.Log("Start imporing user from OVH");

                    Users user = new Users();
                    user.id = OVHDatabase.OVHDatabaseUtilities.users[phonenumber][0];
                    user.username = OVHDatabase.OVHDatabaseUtilities.users[phonenumber][1];
                    user.firstname = OVHDatabase.OVHDatabaseUtilities.users[phonenumber][2];
                    user.lastname = OVHDatabase.OVHDatabaseUtilities.users[phonenumber][3];
                    // The stored number is passed through PhoneContacts.RemoveNotNumbers, so the
                    // cache key written below can differ from the phonenumber argument.
                    user.phonenumber = PhoneContacts.RemoveNotNumbers(phonenumber);
                    user.appversion = UnityEngine.Application.version;

                    Debug.Log("OVH GetPushID");
                    yield return OVHDatabase.OVHDatabaseUtilities.GetPushID(user.id);
                    user.pushid = OVHDatabase.OVHDatabaseUtilities.pushID;

                    Debug.Log("Azure InsertUser");
                    // The user is inserted under the id taken from the row, not one from GetMaxID.
                    yield return InsertUser(user);

                    userFromPhone[user.phonenumber] = user;

                    Debug.Log("OVH DlPP");
                    yield return OVHDatabase.OVHDatabaseUtilities.DlPP(user.id);

                    // Passes whatever DlPP left in ppDL to UploadPP.
                    yield return UploadPP(user.id, OVHDatabase.OVHDatabaseUtilities.ppDL);

                    Debug.Log("OVH GetCustomization");
                    yield return OVHDatabase.OVHDatabaseUtilities.GetCustomization(user.id);

                    Debug.Log("Azure InsertOrUpdateCustomization");
                    // GetCustomization leaves the imported customization under the user id, which
                    // is then written here.
                    yield return CustomizationUtilities.InsertOrUpdateCustomization(user.id, OVHDatabase.OVHDatabaseUtilities.customizations[user.id]);

                    if (userFromPhone == null)
                    {
                        userFromPhone = new Dictionary<string, Users>();
                    }

                    if (!userFromPhone.ContainsKey(user.phonenumber))
                    {
                        userFromPhone.Add(user.phonenumber, user);
                    }
                    else
                    {
                        userFromPhone[user.phonenumber] = user;
                    }

                    Debug.Log("End importing user from OVH");
                }
            }

            yield return null;
        }

        public static IEnumerator SearchUsers(string firstLetters)
        {
            searchResults = null;
            // Prefix match on the firstname field only.
            AzureDatabaseUtilities.SelectFiltered<Users>(x => x.firstname.StartsWith(firstLetters));

            while (!AzureDatabaseUtilities.filteredSelectionDone)
            {
                yield return new WaitForEndOfFrame();
            }

            if (AzureDatabaseUtilities.filteredSelectionResult != null)
            {
                searchResults = AzureDatabaseUtilities.filteredSelectionResult as Users[];
            }

            yield return null;
        }

        public static IEnumerator UploadPP(string id, string filePath)
        {
            isUploadingPP = true;

            string fileName = id;

            // Reads the whole file into memory; a missing path throws here, before any upload
            // starts.
            byte[] bytes = File.ReadAllBytes(filePath);

            yield return UploadPP(id, bytes);

            yield return null;
        }

        public static IEnumerator UploadPP(string id, byte[] bytes)
        {
            // When offline nothing is sent and the coroutine ends at once.
            if (InternetConnection.connected)
            {
                isUploadingPP = true;

                string contentType = "image/jpeg";

                // The blob goes into the pps container under the user id as its name, the same
                // container and name GetPP reads from.
                yield return AzureService.blobService.PutImageBlob(UploadPPCompteted, bytes, "pps", id, contentType);


                // PutImageBlob reports through UploadPPCompteted, so this loop waits for that
                // callback to clear the flag.
                while (isUploadingPP)
                {
                    yield return new WaitForEndOfFrame();
                }

            }

            yield return null;
        }

        public static void UploadPPCompteted(RestResponse response)
        {
            // Cleared whatever the outcome; errors are only logged.
            isUploadingPP = false;

            Debug.Log("Response : " + response.ErrorMessage + Environment.NewLine + response.Content);
        }

        public static IEnumerator GetPP(string id)
        {
            if (dowloadedPPs == null)
            {
                dowloadedPPs = new Dictionary<string, Texture2D>();
            }

            WWW www = new WWW("https://storage.example/pps/" + id);
            yield return www;

            // On error, any earlier texture for this id stays in the cache.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("Error downloading " + www.url + Environment.NewLine + www.error);
            }
            else
            {
                Debug.Log("PP downloaded : " + id);
                if (dowloadedPPs.ContainsKey(id))
                {
                    dowloadedPPs[id] = www.texture;
                }
                else
                {
                    dowloadedPPs.Add(id, www.texture);
                }
            }

            yield return null;
        }
    }
}
