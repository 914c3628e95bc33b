/*
 * Wraps friendship inserts, deletes and lookups as Unity coroutines that start an
 * AzureDatabaseUtilities call and yield once per frame until it completes. Pair lookups leave
 * their rows in the static friendshipResults field, which DeleteFriendship(string, string) reads
 * after awaiting the lookup. GetFriends stores each user's friend ids in friendsOfId. Lookups wait
 * on AzureDatabaseUtilities' shared filteredSelectionDone flag and read filteredSelectionResult,
 * so results hold only once the coroutine has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AzureDatabase
{
    public class FriendshipUtilities
    {
        /// <summary>
        /// Rows from the last GetFriendship, or null while it runs or when its result was not a
        /// Friendship array.
        /// </summary>
        public static Friendship[] friendshipResults = null;
        /// <summary>
        /// Maps a user id to the ids on the other side of its friendships; filled by GetFriends.
        /// </summary>
        public static Dictionary<string, List<string>> friendsOfId;

        public static IEnumerator InsertFriendship(string firstUser, string secondUser)
        {
            Friendship newFriendship = new Friendship(firstUser, secondUser);

            yield return InsertFriendship(newFriendship);
        }

        public static IEnumerator InsertFriendship(Friendship friendship)
        {
            bool insertDone = false;
            // Completes once the callback runs, whatever its success value.
            AzureDatabaseUtilities.InsertEntryWithResult<Friendship>(friendship, (success) => insertDone = true);
            while (insertDone == false)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        public static IEnumerator DeleteFriendship(string firstUser, string secondUser)
        {
            // Matches both orderings, so every (a, b) and (b, a) row is deleted, one awaited
            // delete at a time.
            yield return GetFriendship(firstUser, secondUser);

            if (friendshipResults != null)
            {
                foreach (Friendship friendship in friendshipResults)
                {
                    yield return DeleteFriendship(friendship);
                }
            }

            yield return null;
        }

        public static IEnumerator DeleteFriendship(Friendship friendship)
        {
            bool deleteDone = false;
            AzureDatabaseUtilities.DeleteEntryWithResult<Friendship>(friendship.id, (success) => deleteDone = true);
            while (deleteDone == false)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return null;
        }

        public static IEnumerator GetFriendship(string firstUser, string secondUser)
        {
            System.Linq.Expressions.Expression<System.Func<Friendship, bool>> predExpr =
                friendship => (friendship.firstuser == firstUser && friendship.seconduser == secondUser) ||
                (friendship.firstuser == secondUser && friendship.seconduser == firstUser);

            friendshipResults = null;
            AzureDatabaseUtilities.SelectFiltered<Friendship>(predExpr);
            while (AzureDatabaseUtilities.filteredSelectionDone == false)
            {
                yield return new WaitForEndOfFrame();
            }

            friendshipResults = AzureDatabaseUtilities.filteredSelectionResult as Friendship[];

            yield return null;
        }

        public static IEnumerator GetFriends(string id)
        {
            // A friendship row may list the user on either side, so both columns are matched.
            System.Linq.Expressions.Expression<System.Func<Friendship, bool>> predExpr =
                friendship => (friendship.firstuser == id || friendship.seconduser == id);

            if (friendsOfId == null)
            {
                friendsOfId = new Dictionary<string, List<string>>();
            }
            // An empty list is placed before the query, so readers on a first call find an entry.
            if (!friendsOfId.ContainsKey(id))
            {
                friendsOfId.Add(id, new List<string>());
            }

            AzureDatabaseUtilities.SelectFiltered(predExpr);
            while (AzureDatabaseUtilities.filteredSelectionDone == false)
            {
                yield return new WaitForEndOfFrame();
            }

            List<string> friendsOfThePlayer = new List<string>();
            // A failed read gives null, and then friendsOfId[id] keeps the last list read.
            Friendship[] friendshipResults = AzureDatabaseUtilities.filteredSelectionResult as Friendship[];
            if (friendshipResults == null)
            {
                // On a first call the entry stays the empty list added above.
                yield break;
            }
            foreach (Friendship friendship in friendshipResults)
            {
                // For id "a" and rows (a, b) and (c, a) the list becomes ["b", "c"].
                if (friendship.firstuser == id)
                {
                    friendsOfThePlayer.Add(friendship.seconduser);
                }
                else if (friendship.seconduser == id)
                {
                    friendsOfThePlayer.Add(friendship.firstuser);
                }
            }

            friendsOfId[id] = friendsOfThePlayer;

            yield return null;
        }
    }
}
