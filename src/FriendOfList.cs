/*
 * Shows one friend as a row with a first name and a profile picture, and lets the user delete that
 * friendship. Update keeps asking getPP for the picture until it gets one. DeleteFriendship drops
 * the friend locally, queues the removal in FriendsUpdater, deletes the friendship on the server,
 * saves the list and then destroys the row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendOfList : MonoBehaviour
{
    [HideInInspector]
    public UserData thisFriend;

    [SerializeField]
    private GameObject nameGO;
    [SerializeField]
    private GameObject pictureGO;
    [SerializeField]
    private GameObject moreGO;

    private bool selected;
    private bool init;

    public void Init()
    {
        init = true;
        nameGO.GetComponent<Text>().text = thisFriend.firstname;
        pictureGO.GetComponent<RawImage>().texture = thisFriend.getPP();
        // Friends.OrderFriends always puts the user with id "0" first. For that row moreGO is
        // hidden.
        if (thisFriend.id == "0")
        {
            moreGO.SetActive(false);
        }
    }

    void Update()
    {
        // The init check keeps Update from reading thisFriend before Init has assigned it.
        if (init && pictureGO.GetComponent<RawImage>().texture == null)
        {
            pictureGO.GetComponent<RawImage>().texture = thisFriend.getPP();
        }
    }

    public void StartDeleteFriendship()
    {
        StartCoroutine(DeleteFriendship());
    }

    private IEnumerator DeleteFriendship()
    {
        // UPDATE
        Friends.friends.Remove(thisFriend);
        // The queued removal is applied after the next Friends.UpdateAll. A server list that still
        // holds this friend therefore can't bring the friend back.
        FriendsUpdater.FriendToRemove(thisFriend);

        yield return AzureDatabase.FriendshipUtilities.DeleteFriendship(Temp.me.id, thisFriend.id);
        Friends.SaveInPlayerPrefs();

        // The row is destroyed only after the server call and the save have finished.
        Destroy(this.gameObject);
        yield return null;
    }
    
    void OnDestroy()
    {
        // Whatever texture the picture shows is destroyed together with the row.
        Destroy(pictureGO.GetComponent<RawImage>().texture);
    }
}
