using UnityEngine;

/// <summary>
/// Branch deep links: who the user is, and the link shared with a capture.
/// </summary>
public static class ValnevioBranch
{
    private static readonly string shareText = IOSCapture.shareText;

    public static void SetIdentity(string id)
    {
        Branch.setIdentity(id);
    }

    /// <summary>
    /// Makes a short link for the user's capture and puts it in the share text (IOSCapture.shareText).
    /// Without a link, the text is shared alone.
    /// </summary>
    public static void SetShareText(PreVisualisation.MediaType mediaType)
    {
        string text = shareText;
        IOSCapture.shareText = text;

        BranchUniversalObject universalObject = new BranchUniversalObject();
        universalObject.canonicalIdentifier = "gab/" + Temp.me.id + "/" + mediaType;
        universalObject.title = text;

        BranchLinkProperties linkProperties = new BranchLinkProperties();
        linkProperties.feature = "share";

        Branch.getShortURL(universalObject, linkProperties, (url, error) =>
        {
            if (error != null)
            {
                Debug.LogError("Branch link error: " + error);
            }
            else
            {
                IOSCapture.shareText = text + " " + url;
            }
        });
    }
}
