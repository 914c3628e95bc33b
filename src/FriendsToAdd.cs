using UnityEngine;

/// <summary>
/// Lists the users found in the phone's contacts who are not friends yet, each with a friend
/// request button. It is rebuilt whenever the contacts processing finishes.
/// </summary>
public class FriendsToAdd : MonoBehaviour {
    [SerializeField]
    private GameObject friendToAddPrefab;

    void Start()
    {
        Refresh();
        PhoneContacts.OnEndProcessing += Refresh;
    }

    void Refresh()
    {
        // No contact number processed yet.
        if (PhoneContacts.usersInContacts == null)
        {
            return;
        }
        int nbChildren = transform.childCount;
        for (int i = 0; i < nbChildren; i++)
        {
            DestroyImmediate(transform.GetChild(0).gameObject);
        }

        foreach (UserData user in PhoneContacts.usersInContacts)
        {
            if (!Friends.IsAFriend(user.id))
            {
                GameObject newFriendToAdd = Instantiate(friendToAddPrefab);
                newFriendToAdd.transform.SetParent(transform);
                newFriendToAdd.transform.localScale = Vector3.one;
                newFriendToAdd.GetComponent<FriendToAdd>().user = user;
                newFriendToAdd.GetComponent<FriendToAdd>().Init();
            }
        }
    }

    void OnDestroy()
    {
        PhoneContacts.OnEndProcessing -= Refresh;
    }
}
