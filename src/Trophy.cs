/*
 * Base class for trophies that unlock a Model. An unlock is saved under the PlayerPrefs key
 * "Trophy" plus trophyName. CheckLock restores it silently. TrophyUnlocked also reports the unlock
 * to analytics and calls the subclass OnUnlock, once per unlock. UnlockOnFocus arms a deferred
 * unlock that OnApplicationFocus grants only if the app regains focus within 60 seconds.
 */
using UnityEngine;
using System;

public abstract class Trophy : MonoBehaviour
{

    public string trophyName;
    public Model model;

    [HideInInspector]
    public bool unlocked;
    DateTime startWaitingTime;
    bool unlockOnFocus;

    public abstract void Init ();

    public abstract void ShowHint ();

    public abstract void OnUnlock();


    public void CheckLock ()
    {
        if (PlayerPrefs.GetInt ("Trophy" + trophyName, 0) > 0)
        {
			UnlockModel ();
        }
    }

    public void TrophyUnlocked()
    {    
        if (!unlocked)
        {
			UnlockModel ();
			ValnevioAmplitude.TrophyUnlocked(trophyName);
			OnUnlock();
        }
    }

	void UnlockModel(){
		unlocked = true;
		model.unlocked = true;
		PlayerPrefs.SetInt ("Trophy" + trophyName, 1);
	}

    public void UnlockOnFocus()
    {
        unlockOnFocus = true;
        startWaitingTime = DateTime.Now;
        
    }

    void OnApplicationFocus(bool focus)
    {
        if (focus && unlockOnFocus)
        {
            unlockOnFocus = false;
            // For example, returning after 45 seconds unlocks. Returning after 90 seconds drops
            // the pending unlock, and a new UnlockOnFocus call is needed.
            if ((DateTime.Now - startWaitingTime).TotalSeconds < 60)
            {
                Debug.Log("Time without focus : " + (DateTime.Now - startWaitingTime).TotalSeconds);
                TrophyUnlocked();
            }
        }
    }
}
