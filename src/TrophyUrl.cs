/*
 * Trophy unlocked by visiting the configured url, either from the hint button or when OpenURL
 * reports that exact url opened. Both paths arm the unlock that fires if the app regains focus
 * within a minute.
 */
using UnityEngine;
using UnityEngine.Events;

public class TrophyUrl : Trophy
{

    [SerializeField]
    string url = "https://www.snapchat.com/add/gabseeapp";
    
    [SerializeField]
    string serviceName = "snapchat";

    public override void Init ()
    {
   		OpenURL.OnURLOpened += UrlOpened;
   
    }

    

    public override void ShowHint ()
    {
        TrophiesManager.ShowPopup("Follow us on " + serviceName + " to unlock this animation", "GO", OpenUrl);
    }

    public override void OnUnlock()
    {
        
    }

   void UrlOpened(string _url)
    {
        if(url == _url && !unlocked)
        {
            UnlockOnFocus();
        }
    }

    void OpenUrl()
    {
        Application.OpenURL(url);
        if (!unlocked)
        {
            UnlockOnFocus();
        }
    }
   
}
