using System;
using UnityEngine;

/// <summary>
/// Opens the SMS app with the invite text, with no recipient chosen.
/// </summary>
public static class SMSInvite
{
    public delegate void SMSInviteSentAction();
    public static event SMSInviteSentAction SMSInviteSent;

    public static void _SendInvite()
    {
        // The same escaped body as FriendToInvite sends.
        Application.OpenURL("sms:?body=" + Uri.EscapeDataString(FriendToInvite.message));
        if (SMSInviteSent != null)
            SMSInviteSent();
    }
}
