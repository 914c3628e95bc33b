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
        Drop();

        FriendsList friendsList = FindObjectOfType<FriendsList>();
        if (friendsList != null)
        {
            friendsList.UpdateFriendsList();
        }

        // The row is gone, so the backend calls run on the lasting AzureService.
        AzureService.instance.StartCoroutine(AcceptOnAzure(Temp.me.id, sender.id));
    }

    public void Decline()
    {
        Drop();
        AzureService.instance.StartCoroutine(AzureDatabase.FriendRequestUtilities.DeleteFriendRequest(Temp.me.id, sender.id));
    }

    static IEnumerator AcceptOnAzure(string myId, string senderId)
    {
        yield return AzureDatabase.FriendshipUtilities.InsertFriendship(myId, senderId);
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
