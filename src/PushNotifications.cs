using System.Collections;
using System.Collections.Generic;
using AzureDatabase;
using UnityEngine;

/// <summary>
/// GetIDsAndUpdate depends on instance, set in Start, because its callback starts a coroutine on
/// it.
/// </summary>
public class PushNotifications : MonoBehaviour
{
    public static bool getIdInProgress = false;

	public static PushNotifications instance = null;

    private void Start()
    {
        instance = this;
    }

    /// <summary>
    /// Init the Notification to the one's Device.
    /// </summary>
    public static void Init()
    {
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID")
            .HandleNotificationOpened(HandleNotificationOpened)
            .EndInit();
    }

    /// <summary>
    /// Update the Notification from the one's Device.
    /// </summary>
    public static void UpdateTags()
    {
        Dictionary<string, string> tags = new Dictionary<string, string>();
        tags.Add("platform", "Android");
        // Sends Temp.me.id, so it has to run after the user ID is set, as PostDigitsRegister does.
        tags.Add("userid", Temp.me.id);
        tags.Add("appversion", Application.version);
        OneSignal.SendTags(tags);
    }

    /// <summary>
    /// Open to the notif
    /// </summary>
    /// <param name="result"></param>
    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        Debug.Log("HandleNotificationOpened");
    }

    /// <summary>
    /// Collect and save the Onesignal's ID and the push ID.
    /// </summary>
	public static void GetIDs()
    {
        // The flag stays true until OneSignal calls back, and SaveIDs clears it.
        getIdInProgress = true;
        OneSignal.IdsAvailable(SaveIDs);
    }

	/// <summary>
	/// Save the Onesignal's ID and the push ID in the Temp.me instance.
	/// </summary>
	/// <param name="onesignalid"></param>
	/// <param name="pushid"></param>
    private static void SaveIDs(string onesignalid, string pushid)
    {
		Temp.me.onesignalid = onesignalid;
        Temp.me.pushid = pushid;
        getIdInProgress = false;
    }

    public static void GetIDsAndUpdate()
    {
        getIdInProgress = true;
        // StartUpdateIDs starts its coroutine on instance, so the callback needs a
        // PushNotifications that has run Start.
        OneSignal.IdsAvailable(StartUpdateIDs);
    }

    private static void StartUpdateIDs(string onesignalid, string pushid)
    {
        instance.StartCoroutine(UpdateIDs(onesignalid, pushid));
    }

    private static IEnumerator UpdateIDs(string onesignalid, string pushid)
    {
        Temp.me.onesignalid = onesignalid;
        Temp.me.pushid = pushid;
        getIdInProgress = false;
        
        // Sends the new OneSignal and push IDs together with the stored user and device IDs.
        yield return UsersUtilities.UpdateIDs(Temp.me.id, Temp.me.deviceid, Temp.me.onesignalid, Temp.me.pushid);
    }
}
