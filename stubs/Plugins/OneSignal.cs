// Stand-in for the OneSignal push SDK: tags are kept and printed; this device's player id and push token
// are made once and kept under the data folder, as the SDK caches them.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class OSNotificationOpenedResult
{
}

public static class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    /// <summary>Every tag sent from this run.</summary>
    public static Dictionary<string, string> Tags = new Dictionary<string, string>();

    // Nothing opens a notification here; the handler is kept as the SDK keeps it.
    static NotificationOpened notificationOpened;

    public class UnityBuilder
    {
        string appId;

        internal UnityBuilder(string appId)
        {
            this.appId = appId;
        }

        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            notificationOpened = handler;
            return this;
        }

        public void EndInit()
        {
            Debug.Log("[OneSignal] init " + appId);
        }
    }

    public static UnityBuilder StartInit(string appId)
    {
        return new UnityBuilder(appId);
    }

    public static void SendTags(Dictionary<string, string> tags)
    {
        foreach (var tag in tags)
        {
            Tags[tag.Key] = tag.Value;
            Debug.Log("[OneSignal] tag " + tag.Key + "=" + tag.Value);
        }
    }

    /// <summary>Calls back at once with this device's ids, made on the first call.</summary>
    public static void IdsAvailable(IdsAvailableCallback callback)
    {
        string file = Path.Combine(StandIn.Settings.DataPath, "onesignal-ids.txt");
        if (!File.Exists(file))
        {
            Directory.CreateDirectory(StandIn.Settings.DataPath);
            File.WriteAllLines(file, new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString("N") });
        }
        string[] ids = File.ReadAllLines(file);
        callback(ids[0], ids[1]);
    }
}
