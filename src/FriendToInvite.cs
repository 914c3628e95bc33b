/*
 * Shows one phone contact. Selecting it opens the device's SMS app addressed to the contact's
 * number, with a fixed invitation text as the body.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FriendToInvite : MonoBehaviour
{
    [SerializeField]
    private Text nameText;

    private string number;
    internal const string message = "Join me on Valnevio ! https://invite.example/sms";

    public void Init(string _username, string _number)
    {
        nameText.text = _username;
        number = _number;
    }

    public void Select()
    {
        // The number and the body are both percent-escaped, so spaces, '+' or '!' can't break the
        // sms: URI.
        string url = string.Format("sms:{0}?body={1}",
            Uri.EscapeDataString(number),
            Uri.EscapeDataString(message)
            );
        
        // An invite event is recorded before the SMS app is opened.
        ValnevioAmplitude.SmsInvite();
        Application.OpenURL(url);
    }
}
