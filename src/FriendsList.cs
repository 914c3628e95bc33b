/*
 * Rebuilds a list of FriendOfList rows from Friends.friends at start and after each FriendsUpdater
 * pass. The optional status text shows "..." while the list is built, a message when there are no
 * friends, and nothing otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendsList : MonoBehaviour {
    [SerializeField]
    private GameObject friendPrefab;
    [SerializeField]
    private Text messageText;

    void Start()
    {
        UpdateFriendsList();
        // The handler is removed in OnDestroy, so the static event never calls a destroyed list.
        FriendsUpdater.OnEndUpdate += UpdateFriendsList;
    }

    public void UpdateFriendsList()
    {
        // The status text is optional. Unity's bool conversion is false when it isn't assigned.
        if (messageText)
        {
            messageText.text = "...";
        }
        // Destroy previous items
        int nbChildren = transform.childCount;
        for (int i = 0; i < nbChildren; i++)
        {
            // Index 0 is used because DestroyImmediate shifts the remaining children down at once.
            DestroyImmediate(transform.GetChild(0).gameObject);
        }

        // This needs Friends.friends to be non-null by the time of Start.
        if (Friends.friends.Count == 0)
        {
            if (messageText)
            {
                messageText.text = "No friend found ..";
            }
        }
        else
        {
            if (messageText)
            {
                messageText.text = string.Empty;
            }
            for (int i = 0; i < Friends.friends.Count; i++)
            {
                GameObject itemOfList = Instantiate(friendPrefab);
                itemOfList.transform.SetParent(transform);
                itemOfList.transform.localScale = Vector3.one;
                // The row keeps a reference to the shared UserData object, not a copy made here.
                itemOfList.GetComponent<FriendOfList>().thisFriend = Friends.friends[i];
                itemOfList.GetComponent<FriendOfList>().Init();
            }
        }
    }

    void OnDestroy()
    {
        FriendsUpdater.OnEndUpdate -= UpdateFriendsList;
    }
}
