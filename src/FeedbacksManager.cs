/*
 * Sends the text typed in the input field as feedback. It opens a mailto link whose subject
 * carries the current user's first name, then clears the field. Empty input does nothing.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class FeedbacksManager : MonoBehaviour
{
    [SerializeField]
    InputField inputField;

    string content;

	public void SendFeedback()
	{
		content = inputField.text;
		if(content != string.Empty)
		{
            inputField.text = string.Empty;

            string email = "support@app.example";
			string subject = "Feedback from "+Temp.me.firstname;	
			// Subject and body are percent-escaped so that spaces, ampersands and line breaks
			// survive inside the URL.
			Application.OpenURL("mailto:" + email + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(content));
		}
	}
}
