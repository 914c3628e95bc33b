/*
 * Fills its own transform with one Request row for each pending friend request. It rebuilds the
 * rows after every FriendsUpdater pass through OnEndUpdate. A request from a user who is already a
 * friend is never shown. Such a request is deleted on the server, queued for removal in
 * FriendsUpdater and dropped from Friends.friendRequests.
 */
using UnityEngine;

public class FriendRequestManager : MonoBehaviour {
    [SerializeField]
    private GameObject requestGO;

    [HideInInspector]
    public PushNotifications pushNotifications;

    void Start()
    {
        // This is looked up once at start. FindObjectOfType returns null when the scene has no
        // such component.
        pushNotifications = FindObjectOfType<PushNotifications>();
        
        // Init friend requests
        UpdateRequests();
        // The handler is added after the first fill and removed in OnDestroy, so the static event
        // never calls a destroyed manager.
        FriendsUpdater.OnEndUpdate += UpdateRequests;
    }

    public void UpdateRequests()
    {
        // Destroy previous items
        int nbChildren = transform.childCount;
        for (int i = 0; i < nbChildren; i++)
        {
            // DestroyImmediate removes the child at once, so index 0 always reaches the next
            // remaining child.
            DestroyImmediate(transform.GetChild(0).gameObject);
        }
        
        if (Friends.friendRequests != null)
        {
            for (int i = 0; i < Friends.friendRequests.Count; i++)
            {
                // If request comes from a friend : don't show it and delete the request
                if (Friends.IsAFriend(Friends.friendRequests[i].id))
                {
                    // The server deletion runs as a separate coroutine and isn't awaited, so the
                    // loop continues at once.
                    StartCoroutine(AzureDatabase.FriendRequestUtilities.DeleteFriendRequest(Temp.me.id, Friends.friendRequests[i].id));
                    FriendsUpdater.RequestToRemove(Friends.friendRequests[i]);
                    Friends.friendRequests.RemoveAt(i);
                    // RemoveAt shifts the next request into slot i. For example, with three
                    // requests where the one at 1 is a friend, the old index 2 becomes 1 and is
                    // checked next.
                    i--;
                }
                else
                {
                    GameObject newRequest = Instantiate(requestGO);
                    newRequest.transform.SetParent(transform);
                    newRequest.transform.localScale = Vector3.one;
                    Request requestScript = newRequest.GetComponent<Request>();
                    requestScript.sender = Friends.friendRequests[i];
                    requestScript.Init();
                }
            }
        }
            
    }

    void OnDestroy()
    {
        FriendsUpdater.OnEndUpdate -= UpdateRequests;
    }
}
