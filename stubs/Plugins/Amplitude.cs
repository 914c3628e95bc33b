// Stand-in for the Amplitude analytics SDK: every call is printed and kept in Events, in call order.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class Amplitude
{
    static Amplitude instance;

    public static Amplitude Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Amplitude();
            }
            return instance;
        }
    }

    /// <summary>What was sent, e.g. "setUserId 100000" or "logEvent Save {\"model\":\"Hello\"}".</summary>
    public List<string> Events = new List<string>();

    public void init(string apiKey)
    {
        Send("init " + apiKey);
    }

    public void setUserId(string userId)
    {
        Send("setUserId " + userId);
    }

    public void setUserProperties(IDictionary<string, object> properties)
    {
        Send("setUserProperties " + JsonSerializer.Serialize(properties));
    }

    public void logEvent(string eventName)
    {
        Send("logEvent " + eventName);
    }

    public void logEvent(string eventName, IDictionary<string, object> properties)
    {
        Send("logEvent " + eventName + " " + JsonSerializer.Serialize(properties));
    }

    void Send(string what)
    {
        Events.Add(what);
        Debug.Log("[Amplitude] " + what);
    }
}
