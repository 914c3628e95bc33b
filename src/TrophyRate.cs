/*
 * Trophy unlocked by opening the app's store page from the hint popup. The unlock is granted if
 * the app regains focus within a minute. OpenStore on its own only opens the page.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TrophyRate : Trophy
{


	public override void Init ()
	{
    }

	public override void ShowHint ()
	{
        
		TrophiesManager.ShowPopup ("Rate Valnevio on the store to unlock this animation", "GO", OpenStoreAndUnlock);

	}

    public override void OnUnlock()
    {
        
    }

    public void OpenStoreAndUnlock()
    {
        OpenStore();
        if (!unlocked)
        {
            UnlockOnFocus();
        }
    }

	public static void OpenStore ()
	{
		string url = string.Empty;
		url = "market://details?id=com.Valnevio.Valnevio";
		Application.OpenURL (url);
	}
}
