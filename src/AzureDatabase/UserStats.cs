/*
 * Defines the per-user counters row and the coroutines that keep it in step with the database.
 * InitUserStats loads the row for Temp.me.id into Temp.me.userStats, inserting a zeroed row when
 * none is found. Each increment method loads the row first if needed, bumps one counter locally,
 * then writes the whole object back. Every database call polls a flag each frame until its
 * callback runs, and the last select result is kept in the static selectedUserStats.
 */
using System;
using AzureServicesForUnity.AppService;
using AzureServicesForUnity;
using System.Collections;
using Object = UnityEngine.Object;
using UnityEngine;

namespace AzureDatabase
{
	[Serializable]
	public class UserStats : AppServiceObjectBase
	{
		public string id;
		public int creation;
		public int sharing;
		public int save;

		/// <summary>
		/// Starts all three counters at zero; InitUserStats uses this for a user who has no row
		/// yet.
		/// </summary>
		public UserStats (string _id)
		{
			id = _id;
			creation = 0;
			sharing = 0;
			save = 0;
		}

		public UserStats (string _id, int _creation, int _sharing, int _save)
		{
			id = _id;
			creation = _creation;
			sharing = _sharing;
			save = _save;
		}
	}

	public class UserStatsUtilities
	{
		/// <summary>
		/// Reset to null before each select request and set by its callback; callers read it right
		/// after SelectUserStats returns.
		/// </summary>
		static UserStats selectedUserStats = null;

		public static IEnumerator InitUserStats()
		{
			yield return SelectUserStats (Temp.me.id);

			if (selectedUserStats != null) {
				Temp.me.userStats = selectedUserStats;
			} else {
				// user stats null
				// create user stats
				Temp.me.userStats = new UserStats (Temp.me.id);
				yield return InsertUserStats (Temp.me.userStats);
			}

			yield return null;
		}

		/// <summary>
		/// The host runs the coroutine; the caller does not wait for the write to finish.
		/// </summary>
		public static void StartIncrementCreation(MonoBehaviour host)
		{
			host.StartCoroutine (IncrementCreation ());
		}

		static IEnumerator IncrementCreation()
		{
			if (Temp.me.userStats == null) {
				yield return InitUserStats ();
			}

			// The count grows in memory before the write, so it stays in Temp.me.userStats
			// whatever the update's outcome, since the callbacks end the wait without checking
			// success.
			Temp.me.userStats.creation++;
			yield return UpdateUserStats (Temp.me.userStats);
		}

		public static void StartIncrementSharing(MonoBehaviour host)
		{
			host.StartCoroutine (IncrementSharing ());
		}

		static IEnumerator IncrementSharing()
		{
			if (Temp.me.userStats == null) {
				yield return InitUserStats ();
			}

			Temp.me.userStats.sharing++;
			yield return UpdateUserStats (Temp.me.userStats);
		}
			
		public static void StartIncrementSave(MonoBehaviour host)
		{
			host.StartCoroutine (IncrementSave ());
		}

		static IEnumerator IncrementSave()
		{
			if (Temp.me.userStats == null) {
				yield return InitUserStats ();
			}
				
			Temp.me.userStats.save++;
			yield return UpdateUserStats (Temp.me.userStats);
		}

		public static IEnumerator InsertOrUpdateUserStats(UserStats userStats)
		{
			yield return SelectUserStats (userStats.id);

			// Inserts when no row with this id exists at the moment of the select, otherwise
			// updates it.
			if (selectedUserStats == null)
				yield return InsertUserStats (userStats);
			else
				yield return UpdateUserStats (userStats);

			yield return null;

		}

		// Insert
		public static IEnumerator InsertUserStats(UserStats userStats)
		{
			var insertDone = false;

			AzureDatabaseUtilities.InsertEntryWithResult<UserStats> (userStats, (success) => 
				{
					insertDone = true;
				});

			while (!insertDone)
				yield return new WaitForEndOfFrame ();

			yield return null;
		}

		// Update
		public static IEnumerator UpdateUserStats(UserStats userStats)
		{
			// Workaround Android
			if ((Application.platform == RuntimePlatform.Android) || (Application.isEditor && AzureService.simulateAndroid))
			{
				// On Android or simulated Android, the row is deleted and then reinserted with the
				// full current counts.
				yield return DeleteUserStats (userStats.id);
				yield return InsertUserStats (userStats);
			}
			else
			{
				var updateDone = false;

				AzureDatabaseUtilities.UpdateEntryWithResult<UserStats> (userStats, (success) => 
					{
						updateDone = true;
					});

				while (!updateDone)
					yield return new WaitForEndOfFrame ();
			}
			yield return null;
		}

		// Delete
		public static IEnumerator DeleteUserStats(string id)
		{
			var deleteDone = false;
			AzureDatabaseUtilities.DeleteEntryWithResult<UserStats> (id, (success) => 
				{
					deleteDone = true;
				});

			while (!deleteDone)
				yield return new WaitForEndOfFrame ();

			yield return null;
		}

		// Select
		public static IEnumerator SelectUserStats(string id)
		{
			var selectDone = false;
			selectedUserStats = null;

			AzureDatabaseUtilities.SelectByIDWithResult<UserStats> (id, (result) => 
				{
					selectDone = true;
					selectedUserStats = result;
				});

			while (!selectDone)
				yield return new WaitForEndOfFrame ();

			yield return null;
		}
	}
}
