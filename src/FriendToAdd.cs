/*
 * Shows a user who is not yet a friend, with a button that sends a friend request. Init hides the
 * button when a request to this user was already sent, then sets the picture and name. Update
 * fills in the picture and the first name if they arrive later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendToAdd : MonoBehaviour
{

    [HideInInspector]
    public UserData user;
    public RawImage profilePicture;
    public Text nameText;

    private bool waitForName;
    private bool init;
    
    public void Init()
    {
        init = true;
        // This checks Friends.sentFriendRequests, which is null-safe and false until the first
        // update.
        if (Friends.AlreadySent(user.id))
        {
            GetComponentInChildren<Button>(true).gameObject.SetActive(false);
        }
        profilePicture.texture = user.getPP();
        nameText.text = user.firstname;
        if (string.IsNullOrEmpty(user.firstname))
        {
            // An empty name makes Update poll until user.firstname is filled.
            waitForName = true;
        }
    }

    void Update()
    {
        if (init && profilePicture.texture == null)
        {
            profilePicture.texture = user.getPP();
        }
        if (waitForName && !string.IsNullOrEmpty(user.firstname))
        {
            nameText.text = user.firstname;
            waitForName = false;
        }
    }

    public void StartSendRequest()
    {
        StartCoroutine(SendRequest());
    }
    
    IEnumerator SendRequest()
    {
        // When offline nothing happens and the button stays visible.
        if (InternetConnection.connected)
        {
            // The user is added locally before the server call, so AlreadySent is true at once.
            // The next UpdateSentFriendRequests rebuilds this list from the server.
            Friends.sentFriendRequests.Add(user);
            // Passing true lets inactive buttons be found too.
            GetComponentInChildren<Button>(true).gameObject.SetActive(false);
            ValnevioAmplitude.AddFriend(user.id);
            yield return AzureDatabase.FriendRequestUtilities.InsertFriendRequest(Temp.me.id, user.id);
        }
        yield return null;
    }

    void OnDestroy()
    {
        Destroy(profilePicture.texture);
    }
}
