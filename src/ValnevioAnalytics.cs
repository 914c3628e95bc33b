/*
 * Logs tutorial completion and the chosen gender as Unity Analytics custom events. TutoDone uses
 * the same user and state keys as the Amplitude event of that name, and the gender is sent as its
 * enum name.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

/// <summary>
/// The app's Unity Analytics custom events.
/// </summary>
public static class ValnevioAnalytics
{
    public static void TutoDone(string userId, string state)
    {
        Analytics.CustomEvent("TutoDone", new Dictionary<string, object>
        {
            { "user", userId },
            { "state", state }
        });
    }

    public static void SetGender(AvatarManagement.Gender gender)
    {
        Analytics.CustomEvent("Gender", new Dictionary<string, object> { { "gender", gender.ToString() } });
    }
}
