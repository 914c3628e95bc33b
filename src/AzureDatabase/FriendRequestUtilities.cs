/*
 * Wraps friend request inserts, deletes and lookups as Unity coroutines. Each one starts an
 * AzureDatabaseUtilities call and then yields once per frame until that call reports completion.
 * Inserts and deletes wait on their own callback, while lookups wait on AzureDatabaseUtilities'
 * shared filteredSelectionDone flag and then read its filteredSelectionResult. Pair lookups leave
 * their rows in the static friendRequestResults field, which the pair delete reads right after
 * awaiting the lookup. Per-user lookups store lists of ids keyed by the queried id, so callers
 * must finish yielding on the coroutine before reading them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AzureDatabase
{
    public class FriendRequestUtilities
    {
        /// <summary>
        /// Rows from the last GetFriendRequest, or null while that query runs or when its result
        /// was not a FriendRequest array.
        /// </summary>
        public static FriendRequest[] friendRequestResults = null;
        /// <summary>
        /// Maps a user id to the ids of users whose requests name it as seconduser; filled by
        /// GetFriendRequests.
        /// </summary>
        public static Dictionary<string, List<string>> friendRequestsOfId;
        /// <summary>
        /// Maps a user id to the ids it named as seconduser in its own requests; filled by
        /// GetSentFriendRequests.
        /// </summary>
        public static Dictionary<string, List<string>> sentFriendRequestsOfId;

        public static IEnumerator InsertFriendRequest(string firstUser, string secondUser)
        {
            FriendRequest newFriendRequest = new FriendRequest(firstUser, secondUser);

            yield return InsertFriendRequest(newFriendRequest);
        }

        public static IEnumerator InsertFriendRequest(FriendRequest friendship)
        {
            bool insertDone = false;
            // The wait ends when the callback runs, whatever its success value, so a failed insert
            // still lets the coroutine finish.
            AzureDatabaseUtilities.InsertEntryWithResult<FriendRequest>(friendship, (success) => insertDone = true);
            while (insertDone == false)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        public static IEnumerator DeleteFriendRequest(string firstUser, string secondUser)
        {
            // The lookup matches both orderings, so deleting (a, b) also removes any (b, a)
            // request; rows are deleted one at a time, each awaited before the next.
            yield return GetFriendRequest(firstUser, secondUser);

            if (friendRequestResults != null)
            {
                foreach (FriendRequest friendship in friendRequestResults)
                {
                    yield return DeleteFriendRequest(friendship);
                }
            }

            yield return null;
        }

        public static IEnumerator DeleteFriendRequest(FriendRequest friendship)
        {
            bool deleteDone = false;
            AzureDatabaseUtilities.DeleteEntryWithResult<FriendRequest>(friendship.id, (success) => deleteDone = true);
            while (deleteDone == false)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        public static IEnumerator GetFriendRequest(string firstUser, string secondUser)
        {
            System.Linq.Expressions.Expression<System.Func<FriendRequest, bool>> predExpr =
                friendship => (friendship.firstuser == firstUser && friendship.seconduser == secondUser) ||
                (friendship.firstuser == secondUser && friendship.seconduser == firstUser);

            // Cleared first, so a reader during the wait sees null rather than rows from an
            // earlier lookup.
            friendRequestResults = null;
            AzureDatabaseUtilities.SelectFiltered<FriendRequest>(predExpr);
            while (AzureDatabaseUtilities.filteredSelectionDone == false)
            {
                yield return new WaitForEndOfFrame();
            }

            friendRequestResults = AzureDatabaseUtilities.filteredSelectionResult as FriendRequest[];

            yield return null;
        }

        public static IEnumerator GetFriendRequests(string id)
        {
            System.Linq.Expressions.Expression<System.Func<FriendRequest, bool>> predExpr =
                friendship => (friendship.seconduser == id);

            if (friendRequestsOfId == null)
            {
                friendRequestsOfId = new Dictionary<string, List<string>>();
            }
            // The key gets an empty list before the query, so on a first call readers find an
            // entry even while the query runs.
            if (!friendRequestsOfId.ContainsKey(id))
            {
                friendRequestsOfId.Add(id, new List<string>());
            }

            AzureDatabaseUtilities.SelectFiltered(predExpr);
            while (AzureDatabaseUtilities.filteredSelectionDone == false)
            {
                yield return new WaitForEndOfFrame();
            }

            List<string> friendsOfTheId = new List<string>();
            // This local shadows the static friendRequestResults, so the static field keeps the
            // last pair lookup.
            FriendRequest[] friendRequestResults = AzureDatabaseUtilities.filteredSelectionResult as FriendRequest[];
            if (friendRequestResults != null)
            {
                foreach (FriendRequest friendRequest in friendRequestResults)
                {
                    // Every returned row has seconduser equal to id, so the sender in firstuser is
                    // what gets collected; for id "b" and rows (a, b) and (c, b) the list becomes
                    // ["a", "c"].
                    if (friendRequest.firstuser == id)
                    {
                        friendsOfTheId.Add(friendRequest.seconduser);
                    }
                    else if (friendRequest.seconduser == id)
                    {
                        friendsOfTheId.Add(friendRequest.firstuser);
                    }
                }
            }

            // A null result stores an empty list here, replacing any earlier one.
            friendRequestsOfId[id] = friendsOfTheId;

            yield return null;
        }

        public static IEnumerator GetSentFriendRequests(string id)
        {
            System.Linq.Expressions.Expression<System.Func<FriendRequest, bool>> predExpr =
                friendship => (friendship.firstuser == id);

            if (sentFriendRequestsOfId == null)
            {
                sentFriendRequestsOfId = new Dictionary<string, List<string>>();
            }
            if (!sentFriendRequestsOfId.ContainsKey(id))
            {
                sentFriendRequestsOfId.Add(id, new List<string>());
            }

            AzureDatabaseUtilities.SelectFiltered(predExpr);
            while (AzureDatabaseUtilities.filteredSelectionDone == false)
            {
                yield return new WaitForEndOfFrame();
            }

            List<string> friendsOfTheId = new List<string>();
            FriendRequest[] friendRequestResults = AzureDatabaseUtilities.filteredSelectionResult as FriendRequest[];
            if (friendRequestResults != null)
            {
                foreach (FriendRequest friendRequest in friendRequestResults)
                {
                    // For id "a" and rows (a, b) and (a, c) the list becomes ["b", "c"].
                    if (friendRequest.firstuser == id)
                    {
                        friendsOfTheId.Add(friendRequest.seconduser);
                    }
                    else if (friendRequest.seconduser == id)
                    {
                        friendsOfTheId.Add(friendRequest.firstuser);
                    }
                }
            }

            sentFriendRequestsOfId[id] = friendsOfTheId;

            yield return null;
        }
    }
}
