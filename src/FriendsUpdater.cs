/*
 * Drives the periodic refresh of friend data. After waiting for login it runs a pass every
 * nbSeconds while online. Each pass starts the profile-picture queue, runs or waits for
 * Friends.UpdateAll, applies the queued local changes and raises OnEndUpdate so the lists rebuild.
 * A connection loss stops all its coroutines and clears the shared flags, and a regained
 * connection starts the loop again. The static toAdd, toRemove and requestsToRemove lists collect
 * changes made on the device and are applied after the server data arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FriendsUpdater : MonoBehaviour {
    //         PUBLIC

    public delegate void EndUpdateAction();
    /// <summary>
    /// Raised at the end of each pass that runs to completion. FriendsList and FriendRequestManager
    /// rebuild their rows on it.
    /// </summary>
    public static event EndUpdateAction OnEndUpdate;

    //         PRIVATE

    #region PRIVATE

    private PhoneContacts phoneContacts;
    private InternetConnection internetConnection;

    // UPDATE DATA
    public static List<UserData> toRemove;
    /// <summary>
    /// Each list holds at most one entry per user id. An id is never in toAdd and toRemove at the
    /// same time.
    /// </summary>
    public static List<UserData> toAdd;
    public static List<UserData> requestsToRemove;

    // VARIABLES
    [SerializeField]
    private int nbSeconds = 10; // nbSeconds >= 10 to avoid lag

    private bool stop = false;
    /// <summary>
    /// This guards against starting a second UpdatePeriodically loop.
    /// </summary>
    private bool isUpdatingPeriodically = false;
    /// <summary>
    /// This keeps ForceUpdate and the loop from running two passes at once.
    /// </summary>
    private bool isUpdating = false;
    /// <summary>
    /// OnEnable runs before Start. This flag keeps the first enable from subscribing before Init
    /// has done so.
    /// </summary>
    private bool init = false;
    #endregion // PRIVATE

    #region FRIENDS LIST UPDATE

    void Start()
    {
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        phoneContacts = FindObjectOfType<PhoneContacts>();
        internetConnection = FindObjectOfType<InternetConnection>();

        InternetConnection.OnInternetConnectionLoss += StopUpdatePeriodically;
        InternetConnection.OnInternetConnectionFound += ResumeUpdatePeriodically;
        init = true;

        // To avoid problems
        toRemove = new List<UserData>();
        // FriendToAdd, FriendToRemove and RequestToRemove need these lists, so they work only
        // after Init has run. Creating the lists again also drops any queued change.
        toAdd = new List<UserData>();
        requestsToRemove = new List<UserData>();

        // ProfilPictures
        PPsManager.LoadFromPlayerPrefs();

        // The starting value of stop follows the current connection state.
        stop = !InternetConnection.connected;

        // Wait for login
        while (string.IsNullOrEmpty(Temp.me.id))
        {
            yield return new WaitForEndOfFrame();
        }

        if (InternetConnection.connected)
        {
            StartUpdatePeriodically();
        }

        // Contact import begins only after login and after the first pass has been started.
        PhoneContacts.Init();
    }

    void StartUpdatePeriodically()
    {
        // Calling this while the loop runs has no effect.
        if (!isUpdatingPeriodically)
        {
            stop = false;
            isUpdatingPeriodically = true;
            StartCoroutine(UpdatePeriodically());
        }
    }

    void StopUpdatePeriodically()
    {
        stop = true;
        // This also ends any pass in progress, Friends.UpdateAll's included, and the pictures
        // queue, so their flags are cleared by hand. OnEndUpdate is not raised for that pass.
        StopAllCoroutines();
        isUpdatingPeriodically = false;
        isUpdating = false;
        Friends.isUpdating = false;
        PPsManager.isProcessing = false;
        PPsManager.isUpdating = false;
    }

    void ResumeUpdatePeriodically()
    {
        // Clearing stop alone lets a loop that is still running continue. A new loop is started
        // only when none runs.
        stop = false;
        if (!isUpdatingPeriodically)
        {
            StartUpdatePeriodically();
        }
    }

    IEnumerator UpdatePeriodically()
    {
        while (!stop)
        {
            if (InternetConnection.connected && !isUpdating)
            {
                // The wait counts from the end of a pass. With a 3-second pass and nbSeconds 10,
                // passes start about 13 seconds apart.
                yield return UpdateAll();
            }
            yield return new WaitForSeconds(nbSeconds);
        }
    }
    #endregion // FRIENDS LIST UPDATE

    public void ForceUpdate()
    {
        // A call during a pass is ignored. Otherwise this pass runs beside the loop, which skips
        // its own pass while isUpdating is set.
        if (!isUpdating)
        {
            StartCoroutine(UpdateAll());
        }
    }

    IEnumerator UpdateAll()
    {
        Debug.Log("Start update all");
        isUpdating = true;
        

        // ProfilPictures
        if (!PPsManager.isProcessing)
        {
            // The picture queue is started but not awaited, so it runs alongside the friends
            // update.
            StartCoroutine(PPsManager.ProcessQueue());
        }

        // When offline or not logged in, the server step is skipped. Queued changes are still
        // applied and the event is still raised.
        if (InternetConnection.connected && Temp.isLogin && !Friends.isUpdating)
        {
            yield return Friends.UpdateAll(this);
        }
        else if (InternetConnection.connected && Temp.isLogin && Friends.isUpdating)
        {
            // Another caller's Friends.UpdateAll is running, so this pass waits for it instead of
            // starting a new one.
            while (Friends.isUpdating)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        // Changes are applied after the server data, so local adds and removals win over a server
        // list that hasn't caught up.
        CheckToAddAndRemove();

        // The null check covers the case where no handler is subscribed.
        if (OnEndUpdate != null)
        {
            OnEndUpdate();
        }
        isUpdating = false;

        Debug.Log("End update all");
        yield return null;
    }

    private void CheckToAddAndRemove()
    {
        // Friend removals are applied first, then friend additions, then request removals. Each
        // list is emptied once it has been applied.
        foreach (UserData toRemUser in toRemove)
        {
            Friends.RemoveFriend(toRemUser.id);
        }
        toRemove.Clear();

        foreach (UserData toAddUser in toAdd)
        {
            Friends.AddFriend(toAddUser);
        }
        toAdd.Clear();

        foreach (UserData toRemUser in requestsToRemove)
        {
            Friends.RemoveRequest(toRemUser.id);
        }
        requestsToRemove.Clear();
    }

    #region USERDATA LISTS

    public static void FriendToAdd(UserData user)
    {
        // A later call cancels an earlier opposite call for the same id. Removing and then adding
        // user 5 leaves 5 only in toAdd.
        if (UserData.ListContains(toRemove, user.id))
        {
            UserData.RemoveUser(toRemove, user.id);
        }
        if (!UserData.ListContains(toAdd, user.id))
        {
            toAdd.Add(user);
        }
    }

    public static void FriendToRemove(UserData user)
    {
        if (UserData.ListContains(toAdd, user.id))
        {
            UserData.RemoveUser(toAdd, user.id);
        }
        if (!UserData.ListContains(toRemove, user.id))
        {
            toRemove.Add(user);
        }
    }

    public static void RequestToRemove(UserData user)
    {
        // A request that is already queued is not added twice.
        if (!UserData.ListContains(requestsToRemove, user.id))
        {
            requestsToRemove.Add(user);
        }
    }

    #endregion // USERDATA LISTS

    #region ON ENABLE/DISABLE/DESTROY

    void OnEnable()
    {
        // Init subscribes the first time. A later enable subscribes again and, when online, starts
        // again the passes that OnDisable stopped.
        if (init)
        {
            InternetConnection.OnInternetConnectionLoss += StopUpdatePeriodically;
            InternetConnection.OnInternetConnectionFound += ResumeUpdatePeriodically;
            if (InternetConnection.connected)
            {
                StartUpdatePeriodically();
            }
        }
    }

    void OnDisable()
    {
        // Unsubscribed so the static events never call a disabled updater. The passes stop as on a
        // connection loss, which clears their flags (a deactivation ends the coroutines anyway).
        InternetConnection.OnInternetConnectionLoss -= StopUpdatePeriodically;
        InternetConnection.OnInternetConnectionFound -= ResumeUpdatePeriodically;
        StopUpdatePeriodically();
    }

    #endregion
}
