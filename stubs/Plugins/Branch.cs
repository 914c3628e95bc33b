// Stand-in for the Branch deep-link SDK: the session opens with no link, identity and link requests are
// printed, and a short link is built from the content's canonical identifier.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class BranchUniversalObject
{
    public string canonicalIdentifier;
    public string title;
    public string contentDescription;
    public string imageUrl;
    public Dictionary<string, string> metadata = new Dictionary<string, string>();

    public string ToJsonString()
    {
        return JsonSerializer.Serialize(this, Branch.Json);
    }
}

public class BranchLinkProperties
{
    public List<string> tags = new List<string>();
    public string feature;
    public string channel;
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();

    public string ToJsonString()
    {
        return JsonSerializer.Serialize(this, Branch.Json);
    }
}

public static class Branch
{
    internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

    /// <summary>The app was not opened from a link: empty parameters, no error, at once.</summary>
    public static void initSession(Action<BranchUniversalObject, BranchLinkProperties, string> callback)
    {
        Debug.Log("[Branch] initSession");
        callback(new BranchUniversalObject(), new BranchLinkProperties(), null);
    }

    public static void setIdentity(string userId)
    {
        Debug.Log("[Branch] setIdentity " + userId);
    }

    public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, Action<string, string> callback)
    {
        Debug.Log("[Branch] getShortURL " + universalObject.ToJsonString() + " " + linkProperties.ToJsonString());
        callback("https://link.example/" + Uri.EscapeDataString(universalObject.canonicalIdentifier ?? string.Empty), null);
    }
}
