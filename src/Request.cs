using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One incoming friend request. Accept and decline act on the lists at once, queue the change so
/// the next FriendsUpdater pass keeps it, and then update the backend.
/// </summary>
public class Request : MonoBehaviour
{
    [HideInInspector]
    public UserData sender;
    public RawImage profilePicture;
    public Text nameText;

    private bool init;

    public void Init()
    {
        init = true;
        profilePicture.texture = sender.getPP();
        nameText.text = sender.firstname;
    }

    void Update()
    {
        if (init && profilePicture.texture == null)
        {
            profilePicture.texture = sender.getPP();
        }
    }

    public void Accept()
    {
        Friends.AddFriend(sender);
        FriendsUpdater.FriendToAdd(sender);
        Friends.SaveInPlayerPrefs();

        FriendsList friendsList = FindObjectOfType<FriendsList>();
        if (friendsList != null)
        {
            friendsList.UpdateFriendsList();
        }

        Drop();
        // The row goes at the end of the frame, so the backend calls run on the manager, which
        // outlives its rows.
        GetComponentInParent<FriendRequestManager>().StartCoroutine(OnAzure(Temp.me.id, sender.id, true));
    }

    public void Decline()
    {
        Drop();
        GetComponentInParent<FriendRequestManager>().StartCoroutine(OnAzure(Temp.me.id, sender.id, false));
    }

    static IEnumerator OnAzure(string myId, string senderId, bool accept)
    {
        if (accept)
        {
            yield return AzureDatabase.FriendshipUtilities.InsertFriendship(myId, senderId);
        }
        yield return AzureDatabase.FriendRequestUtilities.DeleteFriendRequest(myId, senderId);
    }

    void Drop()
    {
        Friends.RemoveRequest(sender.id);
        FriendsUpdater.RequestToRemove(sender);
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        Destroy(profilePicture.texture);
    }
}
