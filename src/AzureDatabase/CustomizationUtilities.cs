using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AzureDatabase
{
	public class CustomizationUtilities
	{
		/// <summary>
		/// Last row read for each user id. An id whose row was never found has no entry.
		/// </summary>
		public static Dictionary<string, Customization> customizationFromId;

		/// <summary>
		/// Shared by every call and overwritten by each SelectCustomization.
		/// </summary>
		static Customization selectedCustomization = null;

		/// <summary>
		/// Whether the last insert or update of a row succeeded.
		/// </summary>
		public static bool saved = false;

		// Get: always asks the database, so the update date read afterwards is the stored one
		public static IEnumerator GetCustomization(string id)
		{
			if (customizationFromId == null)
				customizationFromId = new Dictionary<string, Customization> ();

			yield return SelectCustomization (id);

			if (selectedCustomization != null)
				customizationFromId [id] = selectedCustomization;

			yield return null;
		}

		// Insert or update from the user's avatar, dated now
		public static IEnumerator InsertOrUpdateCustomization(UserData user)
		{
			yield return InsertOrUpdateCustomization (FromAvatarCustomization (user.id, user.customization));
		}

		/// <summary>
		/// Imports a legacy (OVH) customization string, in AvatarCustomization's string form. A
		/// string that does not parse is not stored.
		/// </summary>
		public static IEnumerator InsertOrUpdateCustomization(string id, string ovhCustomization)
		{
			var avatarCustomization = new AvatarCustomization ();
			avatarCustomization.LoadFromString (ovhCustomization);

			if (avatarCustomization.empty)
				Debug.LogError ("No customization to import for id " + id);
			else
				yield return InsertOrUpdateCustomization (FromAvatarCustomization (id, avatarCustomization));

			yield return null;
		}

		static Customization FromAvatarCustomization(string id, AvatarCustomization avatar)
		{
			var customization = new Customization (id);
			customization.updateDate = DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss");
			customization.gender = avatar.gender.ToString ().Substring (0, 1);
			customization.face = avatar.face;
			customization.hairs = avatar.hairs;
			customization.eye = avatar.eye;
			customization.nose = avatar.nose;
			customization.lips = avatar.lips;
			customization.top = avatar.top;
			customization.pants = avatar.pants;
			customization.shoes = avatar.shoes;
			customization.beard = avatar.beard;
			customization.glasses = avatar.glasses;
			customization.skinColor = CustomColors.ColorToString (avatar.skinColor);
			customization.hairsColor = CustomColors.ColorToString (avatar.hairsColor);
			customization.eyeColor = CustomColors.ColorToString (avatar.eyeColor);
			customization.lipsColor = CustomColors.ColorToString (avatar.lipsColor);
			customization.topColor = CustomColors.ColorToString (avatar.topColor);
			customization.pantsColor = CustomColors.ColorToString (avatar.pantsColor);
			customization.shoesColor = CustomColors.ColorToString (avatar.shoesColor);
			customization.beardColor = CustomColors.ColorToString (avatar.beardColor);
			customization.glassesColor = CustomColors.ColorToString (avatar.glassesColor);
			return customization;
		}

		static IEnumerator InsertOrUpdateCustomization(Customization customization)
		{
			yield return SelectCustomization (customization.id);

			if (selectedCustomization == null)
				yield return InsertCustomization (customization);
			else
				yield return UpdateCustomization (customization);

			yield return null;
		}

		// Insert
		public static IEnumerator InsertCustomization(Customization customization)
		{
			var insertDone = false;

			AzureDatabaseUtilities.InsertEntryWithResult<Customization> (customization, (success) => 
				{
					saved = success;
					insertDone = true;
				});

			while (!insertDone)
				yield return new WaitForEndOfFrame ();

			yield return null;
		}

		// Update
		static IEnumerator UpdateCustomization(Customization customization)
		{
			// Workaround Android
			if ((Application.platform == RuntimePlatform.Android) || (Application.isEditor && AzureService.simulateAndroid))
			{
				// The row is deleted and then inserted again, so it is briefly absent.
				yield return DeleteCustomization (customization.id);
				yield return InsertCustomization (customization);
			}
			else
			{
				var updateDone = false;

				AzureDatabaseUtilities.UpdateEntryWithResult<Customization> (customization, (success) => 
					{
						saved = success;
						updateDone = true;
					});

				while (!updateDone)
					yield return new WaitForEndOfFrame ();
			}
			yield return null;
		}

		/// <summary>
		/// This flag is shared by all DeleteCustomization calls.
		/// </summary>
		static bool deleteDone = true;
		// Delete
		static IEnumerator DeleteCustomization(string id)
		{
			deleteDone = false;
			AzureDatabaseUtilities.DeleteEntryWithResult<Customization> (id, (success) => 
				{
					deleteDone = true;
				});

			while (!deleteDone)
				yield return new WaitForEndOfFrame ();

			yield return null;
		}

		// Select
		static IEnumerator SelectCustomization(string id)
		{
			var selectDone = false;
			selectedCustomization = null;

			AzureDatabaseUtilities.SelectByIDWithResult<Customization> (id, (result) => 
				{
					selectDone = true;
					selectedCustomization = result;
				});

			while (!selectDone)
				yield return new WaitForEndOfFrame ();

			yield return null;
		}
	}
}
