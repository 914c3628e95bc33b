/*
 * Trophy unlocked by using the app on consecutive days. Visited day-of-year numbers are saved in
 * PlayerPrefs as a semicolon list. They are loaded once into a static list that all instances
 * share, and today is added if it is missing. Init, skipped once the trophy is saved as unlocked,
 * requires the nbDays days before today to be recorded. Today plus those days gives the nbDays + 1
 * days in a row shown in the popups. The unlock then waits for SwitchToLandscape.switchDone and
 * one more frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class TrophyRetention : Trophy
{

	[SerializeField]
	private int nbDays = 1;

	static List<int> useDays = null;

	static int dayNow;

	static void GetUsage ()
	{
		if (useDays == null) {
			useDays = new List<int> ();
			string usageString = PlayerPrefs.GetString ("UseDays", string.Empty);
			string[] dayStrings = usageString.Split (new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (string dayString in dayStrings) {
				int day = -1;
				if (int.TryParse (dayString, out day)) {
					useDays.Add (day);
                    Debug.Log("Use day : " + day);
                }
			}
			// Set only on the first load, so dayNow stays the launch day for the rest of the
			// session.
			dayNow = System.DateTime.Now.DayOfYear;
			if (!useDays.Contains (dayNow))
            {
                
                useDays.Add(dayNow);
                SaveUsage();
			}
		}
    }

	protected static void SaveUsage ()
	{
		string usageString = string.Empty;
		foreach (int d in useDays) {
			// Days 98, 99 and 100 are stored as "98;99;100;". The empty entry after the last
			// semicolon is dropped when loading.
			usageString += d + ";";
		}
		PlayerPrefs.SetString ("UseDays", usageString);
	}

	
	public override void Init ()
	{
		if (PlayerPrefs.GetInt ("Trophy" + trophyName, 0) == 0) {
			GetUsage ();
			bool allDays = true;
			for (int i = 0; i < nbDays; i++) {
				// For example, with nbDays 2 on day 100, days 99 and 98 must both be recorded.
				if (!useDays.Contains (dayNow - i - 1)) {
					allDays = false;
				}
			}
			if (allDays) {
                StartCoroutine(WaitAndUnlocked());
			}
		}
	}

    IEnumerator WaitAndUnlocked()
    {
        while (!SwitchToLandscape.switchDone)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();
        TrophyUnlocked();
    }

	public override void ShowHint ()
	{
		// nbDays counts the earlier days only, so the text adds one for today.
		TrophiesManager.ShowPopup ("Come " + (nbDays + 1) + " days in a row to unlock this animation");
	}

    public override void OnUnlock()
    {
        TrophiesManager.ShowPopup("Congrats, you unlocked a new animation by coming " + (nbDays + 1) + " days in a row!", "GO", Hub.ShowTrophies);
    }

}
