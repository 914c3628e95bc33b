/*
 * Holds the static friend data: the friends list, incoming friend requests and sent friend
 * requests. UpdateAll refreshes all three from the Azure database through three coroutines run on
 * a host MonoBehaviour and waits on one flag per list. A second caller during a run only waits for
 * that run to end. Friends stay sorted by first name with id "0" first, and they are saved to
 * PlayerPrefs as "id,name;" pairs so the list can be reloaded without a connection. The other
 * members add, remove and look up users by id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Friends {
    /// <summary>
    /// Null means the list was neither loaded nor updated. FriendIconsManager uses this to decide
    /// whether to load from PlayerPrefs.
    /// </summary>
    public static List<UserData> friends = null;
    public static List<UserData> friendRequests;
    public static List<UserData> sentFriendRequests;

    /// <summary>
    /// FriendsUpdater also clears this when it stops its coroutines.
    /// </summary>
    public static bool isUpdating;
    private static bool isUpdatingFriends;
    private static bool isUpdatingFriendRequests;
    private static bool isUpdatingSentFriendRequests;
    
    #region UPDATE

    public static IEnumerator UpdateAll(MonoBehaviour coroutinesHost)
    {
        if (isUpdating)
        {
            // A caller that arrives during a run waits for that run and starts nothing itself.
            while (isUpdating)
            { 
                yield return new WaitForEndOfFrame(); 
            }
            yield return null;
        }
        else
        {
            // The flags are set here too, so the wait loop below sees every list as pending from
            // its first check.
            isUpdating = true;
            isUpdatingFriends = true;
            isUpdatingFriendRequests = true;
            isUpdatingSentFriendRequests = true;
            // The coroutines run on the host, so they end when its GameObject is deactivated or
            // destroyed; the host then clears isUpdating, as FriendsUpdater does on disable.
            coroutinesHost.StartCoroutine(UpdateFriends());
            coroutinesHost.StartCoroutine(UpdateFriendRequests());
            coroutinesHost.StartCoroutine(UpdateSentFriendRequests());
            while (isUpdatingFriends || isUpdatingFriendRequests || isUpdatingSentFriendRequests)
            {
                yield return new WaitForEndOfFrame();
            }
            isUpdating = false;
            yield return null;
        }
    }

    static IEnumerator UpdateFriends()
    {
        isUpdatingFriends = true;
        // The friends list is kept, not cleared, so existing UserData objects stay in place and
        // only new ids are fetched.
        if (friends == null)
        {
            friends = new List<UserData>();
        }

        yield return AzureDatabase.FriendshipUtilities.GetFriends(Temp.me.id);
        // Each friend id from the server that is missing locally is fetched, one user at a time.
        foreach (string friendid in AzureDatabase.FriendshipUtilities.friendsOfId[Temp.me.id])
        {
            if (!IsAFriend(friendid))
            {
                yield return AzureDatabase.UsersUtilities.GetUser(friendid);
                AzureDatabase.Users friend = AzureDatabase.UsersUtilities.userFromId[friendid];

                UserData newFriend = new UserData();
                newFriend.LoadAzureEntry(friend);
                friends.Add(newFriend);
            }
        }

        // Local friends that the server no longer lists are dropped. The i-- makes the element
        // that shifts into slot i get checked as well.
        for (int i = 0; i < friends.Count; i++)
        {
            if (!AzureDatabase.FriendshipUtilities.friendsOfId[Temp.me.id].Contains(friends[i].id))
            {
                friends.Remove(friends[i]);
                i--;
            }
        }

        OrderFriends();

        string friendstring = string.Empty;
        for (int i = 0; i < friends.Count; i++)
        {
            friendstring += friends[i].firstname + ", ";
        }
        Debug.Log("My friends : " + friendstring);

        // The list is saved after every friends refresh, so it can be reloaded offline.
        Friends.SaveInPlayerPrefs();

        isUpdatingFriends = false;
        yield return null;
    }

    public static void OrderFriends()
    {
        // OrderBy builds a new list, so the field points to a new List after each call. For
        // example, Zoe, Ann, and Max with id "0" become Max, Ann, Zoe.
        friends = friends.OrderBy(friend => friend.firstname).ToList();
        if (IsAFriend("0"))
        {
            UserData abM = GetFriend("0");
            friends.Remove(abM);
            friends.Insert(0, abM);
        }
    }

    static IEnumerator UpdateFriendRequests()
    {
        isUpdatingFriendRequests = true;
        yield return AzureDatabase.FriendRequestUtilities.GetFriendRequests(Temp.me.id);
        // Unlike friends, this list is cleared and filled with new UserData each time.
        if (friendRequests == null)
        {
            friendRequests = new List<UserData>();
        }
        else
        {
            friendRequests.Clear();
        }
        foreach (string friendid in AzureDatabase.FriendRequestUtilities.friendRequestsOfId[Temp.me.id])
        {
            yield return AzureDatabase.UsersUtilities.GetUser(friendid);
            AzureDatabase.Users friend = AzureDatabase.UsersUtilities.userFromId[friendid];

            UserData newFriend = new UserData();
            newFriend.LoadAzureEntry(friend);
            friendRequests.Add(newFriend);
        }
        isUpdatingFriendRequests = false;
        yield return null;
    }

    /// <summary>
    /// Returns false when requests were never loaded.
    /// </summary>
    public static bool InvitedBy(string userID)
    {
        if (friendRequests != null)
        {
            foreach (UserData userData in friendRequests)
            {
                if (userData.id == userID)
                {
                    return true;
                }
            }
        }
        return false;
    }

    static IEnumerator UpdateSentFriendRequests()
    {
        isUpdatingSentFriendRequests = true;
        yield return AzureDatabase.FriendRequestUtilities.GetSentFriendRequests(Temp.me.id);
        // The list is rebuilt the same way as friendRequests, but from the sent-request ids.
        if (sentFriendRequests == null)
        {
            sentFriendRequests = new List<UserData>();
        }
        else
        {
            sentFriendRequests.Clear();
        }
        foreach (string friendid in AzureDatabase.FriendRequestUtilities.sentFriendRequestsOfId[Temp.me.id])
        {
            yield return AzureDatabase.UsersUtilities.GetUser(friendid);
            AzureDatabase.Users friend = AzureDatabase.UsersUtilities.userFromId[friendid];

            UserData newFriend = new UserData();
            newFriend.LoadAzureEntry(friend);
            sentFriendRequests.Add(newFriend);
        }
        isUpdatingSentFriendRequests = false;
        yield return null;
    }

    public static bool AlreadySent(string userID)
    {
        if (sentFriendRequests != null)
        {
            foreach (UserData userData in sentFriendRequests)
            {
                if (userData.id == userID)
                {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion // UPDATE

    /// <summary>
    /// Only the id and first name are used. A new UserData is made, and the object passed in isn't
    /// stored.
    /// </summary>
    public static void AddFriend(UserData newFriend)
    {
        AddFriend(newFriend.id, newFriend.firstname);
    }

    /// <summary>
    /// This coroutine overload fetches the full user from the database before adding it, then
    /// re-sorts. It expects friends to be non-null.
    /// </summary>
    public static IEnumerator AddFriend(string newFriendID)
    {
        if (!IsAFriend(newFriendID))
        {
            yield return AzureDatabase.UsersUtilities.GetUser(newFriendID);
            AzureDatabase.Users friend = AzureDatabase.UsersUtilities.userFromId[newFriendID];

            UserData newFriend = new UserData();
            newFriend.LoadAzureEntry(friend);
            friends.Add(newFriend);
            OrderFriends();
        }
        yield return null;
    }

    /// <summary>
    /// Does nothing for an id that is already a friend. Otherwise it adds a name-only UserData and
    /// re-sorts.
    /// </summary>
    public static void AddFriend(string newFriendID, string newFriendName)
    {
        if (!IsAFriend(newFriendID))
        {
            UserData newFriend = new UserData(newFriendID, newFriendName);
            friends.Add(newFriend);
            OrderFriends();
        }
    }

    public static void RemoveFriend(string friendID)
    {
        UserData.RemoveUser(friends, friendID);
    }

    public static void RemoveRequest(string userID)
    {
        UserData.RemoveUser(friendRequests, userID);
    }

    #region SAVE

    // Friends data
    public static void SaveInPlayerPrefs()
    {
        // For example, friends Max with id "0" and Ann with id "12" are saved as "0,Max;12,Ann;".
        string friendSave = string.Empty;
        foreach (UserData friend in friends)
        {
            friendSave += friend.id + ',' + friend.firstname + ';';
        }
        PlayerPrefs.SetString("Friends", friendSave);
    }
    
    public static void LoadFromPlayerPrefs()
    {
        if (friends == null)
        {
            friends = new List<UserData>();
        }
        
        string friendSave = PlayerPrefs.GetString("Friends", string.Empty);
        // RemoveEmptyEntries drops the empty piece that follows the trailing ';'.
        string[] usersData = friendSave.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < usersData.Length; i++)
        {
            string[] userDataSplit = usersData[i].Split(',');
            
            string id = userDataSplit[0];
            string name = userDataSplit[1];
            
            // Always be safe
            if (!IsAFriend(id))
            {
                UserData friend = new UserData(id, name);
                friends.Add(friend);
            }
        }
        // The saved order is not trusted, so the merged list is sorted again.
        OrderFriends();
    }

    #endregion // SAVE

    /// <summary>
    /// Returns false while friends is null.
    /// </summary>
    public static bool IsAFriend(string ID)
    {
        if (friends != null)
        {
            foreach (UserData friend in friends)
            {
                if (friend.id == ID)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static UserData GetFriend(string userID)
    {
        // Unlike IsAFriend this needs friends to be non-null. It returns null when the id isn't
        // found.
        foreach (UserData user in friends)
        {
            if (user.id == userID)
            {
                return user;
            }
        }
        return null;
    }
}
