/*
 * Sends the app's analytics to Amplitude through the SDK's shared instance. Initialisation passes
 * the API key to init. SetIdentity and CreatedAccount set the user id and the name properties, and
 * SetGender adds one more user property. The remaining methods log one named event each, with a
 * fixed set of property keys.
 */
using System.Collections.Generic;

/// <summary>
/// The app's product analytics, sent as Amplitude user properties and events.
/// </summary>
public static class ValnevioAmplitude
{
    private static string apiKey = "YOUR_AMPLITUDE_API_KEY";

    public static void Initialisation()
    {
        Amplitude.Instance.init(apiKey);
    }

    public static void SetIdentity(UserData user)
    {
        // The id is set before the properties so that the name properties are stored on this
        // user's profile.
        Amplitude.Instance.setUserId(user.id);
        Amplitude.Instance.setUserProperties(new Dictionary<string, object>
        {
            { "username", user.username },
            { "firstname", user.firstname },
            { "lastname", user.lastname }
        });
    }

    /// <summary>
    /// Unlike SetIdentity, no username is sent. The id is set as the user id and is also repeated
    /// in the event's own properties.
    /// </summary>
    public static void CreatedAccount(string id, string firstname, string lastname)
    {
        Amplitude.Instance.setUserId(id);
        Amplitude.Instance.setUserProperties(new Dictionary<string, object>
        {
            { "firstname", firstname },
            { "lastname", lastname }
        });
        Amplitude.Instance.logEvent("Created account", new Dictionary<string, object> { { "id", id } });
    }

    public static void SetGender(AvatarManagement.Gender gender)
    {
        // ToString gives the enum member's name, so the property holds text rather than the
        // underlying number.
        Amplitude.Instance.setUserProperties(new Dictionary<string, object> { { "gender", gender.ToString() } });
    }

    public static void AddFriend(string id)
    {
        Amplitude.Instance.logEvent("Add friend", new Dictionary<string, object> { { "friend", id } });
    }

    public static void SmsInvite()
    {
        // The event is logged with an empty property set.
        Amplitude.Instance.logEvent("SMS invite", new Dictionary<string, object>());
    }

    public static void TrophyUnlocked(string name)
    {
        Amplitude.Instance.logEvent("Trophy unlocked", new Dictionary<string, object> { { "trophy", name } });
    }

    public static void TutoDone(string userId, string state)
    {
        Amplitude.Instance.logEvent("Tuto done", new Dictionary<string, object>
        {
            { "user", userId },
            { "state", state }
        });
    }

    /// <summary>
    /// Callers pass string.IsNullOrEmpty(text), so textEmpty is true when the capture has no text.
    /// </summary>
    public static void Creation(string model, bool isVideo, bool textEmpty, float recordingTime)
    {
        // hasText is the inverse of textEmpty, so a capture with text passes false and is logged
        // with hasText true. mediaType is derived here from isVideo, while Save and Sharing take
        // it as a ready-made string. ScreenshotTaker.recordingTime is 0 after a photo and the
        // elapsed Time.time seconds after a video.
        Amplitude.Instance.logEvent("Creation", new Dictionary<string, object>
        {
            { "model", model },
            { "mediaType", isVideo ? "Video" : "Photo" },
            { "hasText", !textEmpty },
            { "recordingTime", recordingTime }
        });
    }

    public static void Save(string model, string mediaType, bool hasText, float recordingTime)
    {
        Amplitude.Instance.logEvent("Save", new Dictionary<string, object>
        {
            { "model", model },
            { "mediaType", mediaType },
            { "hasText", hasText },
            { "recordingTime", recordingTime }
        });
    }

    public static void Sharing(string model, string mediaType, string service, bool hasText, float recordingTime)
    {
        Amplitude.Instance.logEvent("Sharing", new Dictionary<string, object>
        {
            { "model", model },
            { "mediaType", mediaType },
            { "service", service },
            { "hasText", hasText },
            { "recordingTime", recordingTime }
        });
    }
}
