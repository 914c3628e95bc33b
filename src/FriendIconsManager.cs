/*
 * Builds a row of selectable friend icons under listTransform, one for each entry of
 * Friends.friends, every time the component is enabled, and keeps one icon selected. RefreshList
 * clears the old icons and loads the saved friend list and picture data if Friends.friends is
 * still null. It then creates and initializes one icon for each friend and selects the first.
 * Select plays the reverse animation on the icon that was selected before, records the new index
 * and user, and plays the selection animation once the new icon is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendIconsManager : MonoBehaviour {
    [SerializeField]
    private Transform listTransform;
    [SerializeField]
    private GameObject friendPrefab;

    [HideInInspector]
    public int currentSelectedIndex;
    public UserData currentSelectedUser;

    void OnEnable()
    {
        // -1 means nothing is selected. This keeps Select from reversing the animation of a child,
        // and it makes the first Select(0) act, since 0 differs from -1.
        currentSelectedIndex = -1;
        RefreshList();
    }

    private void RefreshList()
    {
        // Destroy previous items
        int nbChildren = listTransform.childCount;
        for (int i = 0; i < nbChildren; i++)
        {
            // The index is always 0 because DestroyImmediate removes the child at once and the
            // rest shift down. The count is read before the loop for the same reason.
            DestroyImmediate(listTransform.GetChild(0).gameObject);
        }

        // Load friend list from PlayerPrefs
        if (Friends.friends == null)
        {
            PPsManager.LoadFromPlayerPrefs();
            Friends.LoadFromPlayerPrefs();
        }

        for (int i = 0; i < Friends.friends.Count; i++)
        {
            GameObject item = Instantiate(friendPrefab);

            item.transform.SetParent(listTransform);
            item.transform.localPosition = Vector3.zero;
            item.transform.localScale = Vector3.one;
            
            // The index equals the icon's child position under listTransform, which Select relies
            // on when it calls GetChild(index).
            item.GetComponent<FriendIcon>().index = i;
            item.GetComponent<FriendIcon>().user = Friends.friends[i];
            item.GetComponent<FriendIcon>().Init();
        }
        // With no friends there is no icon to select.
        if (Friends.friends.Count > 0)
        {
            // Selecting happens after every icon exists, so GetChild(0) in Select finds the first
            // friend's icon.
            Select(0);
        }
    }

    public void Select(int index)
    {
        if (index != currentSelectedIndex)
        {
            // With -1 there is no earlier icon whose animation needs reversing.
            if (currentSelectedIndex != -1)
            {
                listTransform.GetChild(currentSelectedIndex).GetComponent<AnimPlayer>().PlayRAnim();
            }

            currentSelectedIndex = index;
            currentSelectedUser = listTransform.GetChild(index).GetComponent<FriendIcon>().user;
            StartCoroutine(PlayWhenAwake(listTransform.GetChild(index).GetComponent<AnimPlayer>()));
        }
    }

    /// <summary>
    /// Waits one frame at a time, by calling itself, until the icon is active in the hierarchy.
    /// This covers an icon whose panel is still being enabled.
    /// </summary>
    private IEnumerator PlayWhenAwake(AnimPlayer animPlayer)
    {
        if (animPlayer.gameObject.activeInHierarchy)
        {
            animPlayer.PlayAnim();
        }
        else
        {
            yield return new WaitForEndOfFrame();
            yield return PlayWhenAwake(animPlayer);
        }
        yield return null;
    }
}
