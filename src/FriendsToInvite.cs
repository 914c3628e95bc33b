/*
 * Lists the phone's contacts as FriendToInvite rows, sorted by name, each with the first number
 * stored for that name. The list is built at start if contacts are already imported, and rebuilt
 * whenever PhoneContacts raises OnEndImport.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FriendsToInvite : MonoBehaviour {
    [SerializeField]
    private GameObject friendToInvitePrefab;

    [SerializeField]
    private GameObject list;

    void Start()
    {
        if (PhoneContacts.contacts != null && PhoneContacts.contacts.Count > 0)
        {
            StartRefresh();
        }
        // The handler is added even when there are no contacts yet, so the first import fills the
        // list.
        PhoneContacts.OnEndImport += StartRefresh;
    }

    void StartRefresh()
    {
        // Destroy previous items
        int nbChildren = list.transform.childCount;
        for (int i = 0; i < nbChildren; i++)
        {
            // Index 0 is used because DestroyImmediate shifts the remaining children down at once.
            DestroyImmediate(list.transform.GetChild(0).gameObject);
        }

        List<string> names = PhoneContacts.contacts.Keys.ToList();
        // The names are sorted with the default string comparison.
        names.Sort();

        foreach (string name in names)
        {
            GameObject newFriendToInvite = Instantiate(friendToInvitePrefab);
            // Each contact name needs at least one number, because index 0 is read.
            newFriendToInvite.GetComponent<FriendToInvite>().Init(name, PhoneContacts.contacts[name][0]);
            newFriendToInvite.transform.SetParent(list.transform);
            newFriendToInvite.transform.localScale = Vector3.one;
        }
    }

    void OnDestroy()
    {
        // Removing the handler keeps the static event from calling a destroyed object.
        PhoneContacts.OnEndImport -= StartRefresh;
    }
}
