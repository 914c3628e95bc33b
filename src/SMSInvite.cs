using System;
using UnityEngine;

/// <summary>
/// Opens the SMS app with the invite text, with no recipient chosen.
/// </summary>
public static class SMSInvite
{
    public delegate void SMSInviteSentAction();
    public static event SMSInviteSentAction SMSInviteSent;

    private static string message = "Join me on Valnevio ! https://invite.example/sms";

    public static void _SendInvite()
    {
        // Escaped as FriendToInvite does, so spaces or ampersands cannot break the sms URL.
        string url = "sms:?body=" + Uri.EscapeDataString(message);

        ValnevioAmplitude.SmsInvite();
        Application.OpenURL(url);
        if (SMSInviteSent != null)
            SMSInviteSent();
    }
}
