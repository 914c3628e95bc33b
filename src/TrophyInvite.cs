/*
 * Trophy unlocked by sending an SMS invite. The hint's button starts the invite, and a sent invite
 * arms the unlock on focus.
 */
using UnityEngine.Events;

public class TrophyInvite : Trophy
{

	public override void Init(){
  		// Subscribed once per Init, so InviteSent runs for every invite while this object exists.
  		SMSInvite.SMSInviteSent += new SMSInvite.SMSInviteSentAction (InviteSent);
    }

    

    public override void ShowHint ()
    {
        TrophiesManager.ShowPopup("Invite a friend to unlock this animation!", "GO", SMSInvite._SendInvite);
    }

    void InviteSent(){
        if (!unlocked)
        {
            UnlockOnFocus();
        }
    }

    public override void OnUnlock()
    {
        
    }

}
