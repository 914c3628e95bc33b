/*
 * Trophy unlocked by shares reported through PreVisualisation.OnSharing. A share counts when its
 * service is in services, or when services is null or empty. When withText is set, the share must
 * also carry text. The count is saved to PlayerPrefs only when more than one share is needed, so a
 * one-share trophy starts from zero each session. Reaching nbShares arms the unlock on focus.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;


public class TrophyShare : Trophy
{

	[SerializeField]
	private List<string> services;




	private int currentNbShares;


	[SerializeField]
	private bool withText;

	string playerPrefCount = string.Empty;

	[SerializeField]
	int nbShares = 1;

	public override void Init ()
    {
		PreVisualisation.OnSharing += ShareDone;

        if(nbShares > 1)
        {
            playerPrefCount = "TrophyShare";
            foreach(var service in services)
            {
                // With services A and B the key is TrophyShareAB, so trophies with the same
                // service list share one saved count.
                playerPrefCount += service;
            }
            currentNbShares = PlayerPrefs.GetInt(playerPrefCount, 0);
        }
    }

	public override void ShowHint ()
	{
        if (nbShares == 1 && !withText)
        {
            TrophiesManager.ShowPopup("Share a gab to unlock this animation");
        }
        else if(nbShares == 1 && withText)
        {
            TrophiesManager.ShowPopup("Share a gab with a speech bubble to unlock this animation");
        }
        else if(currentNbShares >= nbShares && !unlocked)
        {
            TrophyUnlocked();
        }
        else
        {
            // For example, with nbShares 3 and one share counted, the popup shows 2 remaining.
            TrophiesManager.ShowPopup("Share " + nbShares + " gabs to unlock this animation (" + (nbShares - currentNbShares) + " remaining)");
		}
    }

    public override void OnUnlock()
    {
        TrophiesManager.ShowPopup("Congrats, you unlocked a new animation!", "GO", Hub.ShowTrophies);
    }

    void ShareDone(string gabPath, string service, bool isVideo, bool hasText, float recordingTime)
    {
		if (services == null || services.Count == 0 || services.Contains (service)) {
			if (!withText || (withText && hasText)) {
				currentNbShares ++;
				if(nbShares > 1)
                {
					PlayerPrefs.SetInt (playerPrefCount, currentNbShares);
				}
				if(currentNbShares >= nbShares && !unlocked)
                {
                    UnlockOnFocus();
                }
			}
		}
    }

}
