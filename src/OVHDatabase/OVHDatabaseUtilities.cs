using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OVHDatabase
{
    /// <summary>
    /// Read-only access to the legacy user database, used to import its users. Results go into
    /// static fields, so only one lookup of a kind should run at a time.
    /// </summary>
    public class OVHDatabaseUtilities
    {
        static string host = "http://ovh.example";

        public static bool usernameUnique = false;
        /// <summary>
        /// phone number -> [id, username, firstname, lastname]; unknown numbers get no entry.
        /// </summary>
        public static Dictionary<string, string[]> users;
        public static string pushID;
        public static byte[] ppDL;
        /// <summary>
        /// id -> customization string (AvatarCustomization's string form), empty when there is none.
        /// </summary>
        public static Dictionary<string, string> customizations;

        /// <summary>
        /// usernameUnique stays false when the database cannot be reached.
        /// </summary>
        public static IEnumerator CheckUsernameUniqueness(string username)
        {
            usernameUnique = false;

            WWW www = new WWW(host + "/ovh/username?username=" + Uri.EscapeDataString(username));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("Error downloading " + www.url + Environment.NewLine + www.error);
            }
            else
            {
                usernameUnique = www.text.Trim() == "1";
            }

            yield return null;
        }

        public static IEnumerator GetUser(string phone)
        {
            if (users == null)
            {
                users = new Dictionary<string, string[]>();
            }

            WWW www = new WWW(host + "/ovh/user?phone=" + Uri.EscapeDataString(phone));
            yield return www;

            if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
            {
                users[phone] = www.text.Split(';');
            }

            yield return null;
        }

        public static IEnumerator GetPushID(string id)
        {
            pushID = string.Empty;

            WWW www = new WWW(host + "/ovh/pushid?id=" + Uri.EscapeDataString(id));
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                pushID = www.text;
            }

            yield return null;
        }

        /// <summary>
        /// Downloads the profile picture; ppDL is null when there is none.
        /// </summary>
        public static IEnumerator DlPP(string id)
        {
            ppDL = null;

            WWW www = new WWW(host + "/ovh/pp?id=" + Uri.EscapeDataString(id));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("Error downloading " + www.url + Environment.NewLine + www.error);
            }
            else
            {
                ppDL = www.bytes;
            }

            yield return null;
        }

        public static IEnumerator GetCustomization(string id)
        {
            if (customizations == null)
            {
                customizations = new Dictionary<string, string>();
            }

            WWW www = new WWW(host + "/ovh/customization?id=" + Uri.EscapeDataString(id));
            yield return www;

            customizations[id] = string.IsNullOrEmpty(www.error) ? www.text : string.Empty;

            yield return null;
        }
    }
}
