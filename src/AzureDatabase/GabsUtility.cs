/*
 * Uploads the current preview file and its thumbnail to blob storage and records a dated database
 * row per user id. It also downloads both files back into the app's persistent data folder when
 * the cached date differs from the row's date. Coroutines chain the steps: each database call
 * starts a callback-based request, then polls a flag once per frame until the callback sets it.
 * Two static flags track the two uploads, and the static selectedGabs dictionary holds the last
 * select result per id, which callers read right after SelectGab returns. The public path
 * dictionaries map an id to its local thumbnail and video files.
 */
using UnityEngine;
using System;
using System.Collections;
using Object = UnityEngine.Object;
using Unity3dAzure.StorageServices;
using System.Collections.Generic;
using System.IO;

namespace AzureDatabase
{
	public class GabsUtility
	{
		/// <summary>
		/// True from the start of UploadGab until the video upload callback runs; UploadGab does
		/// not finish until this flag and isUploadingMin are both false.
		/// </summary>
		static bool isUploading = false;
		static bool isUploadingMin = false;
		/// <summary>
		/// Created lazily by DownloadGabIfNeeded; an entry starts as null and gets the local .jpg
		/// path once the thumbnail is on disk.
		/// </summary>
		public static Dictionary<string,string> miniaturePaths;
		/// <summary>
		/// Works like miniaturePaths, but entries start as an empty string and receive the .mp4
		/// path, which may be filled after DownloadGabIfNeeded has returned because the video
		/// download runs on its own coroutine.
		/// </summary>
		public static Dictionary<string,string> gabPaths;

		/// <summary>
		/// Shared by every SelectGab call; each call first sets its id's entry to null, so a lookup
		/// with no result reads as null rather than an older row.
		/// </summary>
		static Dictionary<string, Gabs> selectedGabs = new Dictionary<string, Gabs> ();

		// Upload gab
		public static IEnumerator UploadGab(MonoBehaviour coroutineHost)
		{
			if (InternetConnection.connected)
			{
				isUploading = true;
				isUploadingMin = true;

				// The thumbnail upload runs alongside this one and reads the same currentFilePath,
				// so that path must stay unchanged until both uploads finish.
				coroutineHost.StartCoroutine (UploadMiniature ());

				var filePath = PreVisualisation.currentFilePath;
				// Takes the text after the last '/' and splits it on '.': for "dir/clip.mp4"
				// fileName becomes "clip" and the extension "mp4". The name must contain a dot, or
				// the index 1 lookup throws.
				var filePathSplited = filePath.Split('/');
				var fileName = filePathSplited [filePathSplited.Length - 1];
				var nameAndExtension = fileName.Split ('.');

				fileName = nameAndExtension [0];
				var fileExtension = nameAndExtension [1];
				var contentType = "";

				// Only "mp4" gets video/mp4; every other extension is sent as image/jpeg.
				if (fileExtension == "mp4")
					contentType = "video/mp4";
				else
					contentType = "image/jpeg";
				
				var videoBytes = System.IO.File.ReadAllBytes (filePath);
				// The blob name is the user id alone, not the file name, so each user has one
				// video blob in the "videos" container.
				yield return AzureService.blobService.PutImageBlob (UploadCompteted, videoBytes, "videos", Temp.me.id,contentType);

				// Runs after the video request returns and stamps the row with the local time,
				// which DownloadGabIfNeeded later compares with its cached date.
				yield return InsertOrUpdateGab (Temp.me.id, DateTime.Now);

				// Keeps the coroutine alive until both upload callbacks have cleared their flags,
				// since the thumbnail coroutine may still be running.
				while (isUploading || isUploadingMin)
					yield return new WaitForEndOfFrame ();

				yield return null;
			}
			else
				isUploading = false;
		}

		public static IEnumerator UploadMiniature()
		{
			if (InternetConnection.connected)
			{
				var filePath = PreVisualisation.currentFilePath;
				var filePathSplited = filePath.Split('/');
				var fileName = filePathSplited [filePathSplited.Length - 1];
				var nameAndExtension = fileName.Split ('.');

				fileName = nameAndExtension [0];
				var fileExtension = nameAndExtension [1];
				var contentType = "image/jpeg";

				byte[] videoBytes;

				// For a video, the thumbnail is read from Temp.jpg in the persistent data folder,
				// which must already exist; for an image, the image itself is sent as its own
				// thumbnail.
				if (fileExtension == "mp4") {
					var tempFilePath = Path.Combine (Application.persistentDataPath, "Temp.jpg");
					videoBytes = System.IO.File.ReadAllBytes (tempFilePath);
				}
				else {
					videoBytes = System.IO.File.ReadAllBytes (filePath);
				}

				// Stored under id + "Min", the same name DownloadMin later fetches.
				yield return AzureService.blobService.PutImageBlob (UploadMinCompteted, videoBytes, "videos", Temp.me.id + "Min" ,contentType);

				yield return null;
			}
			else
				isUploadingMin = false;
		}

		/// <summary>
		/// Called by the blob service when the video upload ends; it clears the flag whether or not
		/// ErrorMessage is set.
		/// </summary>
		public static void UploadCompteted(RestResponse response)
		{
			isUploading = false;
			Debug.Log ("Response : " + response.ErrorMessage + Environment.NewLine + response.Content);
		}

		public static void UploadMinCompteted(RestResponse response)
		{
			isUploadingMin = false;
			Debug.Log ("Response : " + response.ErrorMessage + Environment.NewLine + response.Content);
		}

		// Download Gab if needed
		public static IEnumerator DownloadGabIfNeeded(string id, MonoBehaviour coroutineHost)
		{
			// Registers the id in both path dictionaries before any wait, so later lookups by id
			// find an entry.
			if (miniaturePaths == null)
				miniaturePaths = new Dictionary<string, string> ();

			if (!miniaturePaths.ContainsKey (id))
				miniaturePaths.Add (id, null);

			if (gabPaths == null)
				gabPaths = new Dictionary<string, string> ();

			if (!gabPaths.ContainsKey (id))
				gabPaths.Add (id, string.Empty);

			yield return SelectGab (id);
			var selectedGab = selectedGabs [id];

			// A missing row, or a row without a date, is only logged; the paths keep their null or
			// empty entries.
			if (selectedGab == null || string.IsNullOrEmpty (selectedGab.updateDate)) {
				Debug.LogError ("No gab for id " + id);
			}
			else if ((PlayerPrefs.GetString (id + "updateDate", string.Empty) == selectedGab.updateDate) &&
				File.Exists (Application.persistentDataPath + "/miniatures/" + id + ".jpg") &&
				File.Exists (Application.persistentDataPath + "/gabs/" + id + ".mp4")) {
				// Cache hit: the stored date matches and both files exist, so each path is filled
				// only if it is still empty.
				if (string.IsNullOrEmpty (miniaturePaths [id]))
					miniaturePaths [id] = Application.persistentDataPath + "/miniatures/" + id + ".jpg";

				if (string.IsNullOrEmpty (gabPaths [id])) {
					gabPaths [id] = Application.persistentDataPath + "/gabs/" + id + ".mp4";
				}
			}
			else {
				// The video download is not awaited. The date is stored once the thumbnail step
				// ends, even if a download failed. The old files are removed first, so in that
				// case a missing file fails the check above next time, and both are fetched again.
				if (File.Exists (Application.persistentDataPath + "/miniatures/" + id + ".jpg"))
					File.Delete (Application.persistentDataPath + "/miniatures/" + id + ".jpg");
				if (File.Exists (Application.persistentDataPath + "/gabs/" + id + ".mp4"))
					File.Delete (Application.persistentDataPath + "/gabs/" + id + ".mp4");
				coroutineHost.StartCoroutine (DownloadGab(id));
				yield return DownloadMin (id);
				PlayerPrefs.SetString (id + "updateDate", selectedGab.updateDate);
			}
			yield return null;
		}

		public static IEnumerator DownloadMin(string id)
		{
			// On a download error this only logs and leaves miniaturePaths unchanged.
			WWW minWww = new WWW ("https://videostore.example/videos/" + id + "Min");
			yield return minWww;

			if (!string.IsNullOrEmpty (minWww.error)) {
				Debug.Log ("Error downloading " + minWww.url + Environment.NewLine + minWww.error);
			}
			else {
				if (!Directory.Exists (Application.persistentDataPath + "/miniatures")) {
					Directory.CreateDirectory (Application.persistentDataPath + "/miniatures");
				}

				File.WriteAllBytes (Application.persistentDataPath + "/miniatures/" + id + ".jpg", minWww.bytes);

				// Needs miniaturePaths to be non-null, which DownloadGabIfNeeded ensures before
				// starting this coroutine.
				miniaturePaths [id] = Application.persistentDataPath + "/miniatures/" + id + ".jpg";
			}

			yield return null;
		}

		public static IEnumerator DownloadGab(string id)
		{
			// Fetches the blob named by the bare id, the name UploadGab writes the video under.
			WWW gabWww = new WWW ("https://videostore.example/videos/" + id);
			yield return gabWww;

			if (!string.IsNullOrEmpty (gabWww.error)) {
				Debug.Log ("Error downloading " + gabWww.url + Environment.NewLine + gabWww.error);
			}
			else {
				if (!Directory.Exists (Application.persistentDataPath + "/gabs")) {
					Directory.CreateDirectory (Application.persistentDataPath + "/gabs");
				}

				File.WriteAllBytes (Application.persistentDataPath + "/gabs/" + id + ".mp4", gabWww.bytes);

				gabPaths [id] = Application.persistentDataPath + "/gabs/" + id + ".mp4";
			}

			yield return null;
		}

		// Insert or update Gab
		public static IEnumerator InsertOrUpdateGab(string id, DateTime dateTime)
		{
			yield return SelectGab (id);
			var selectedGab = selectedGabs [id];

			// selectedGab is the row SelectGab just read for this id.
			if (selectedGab == null)
				yield return InsertGab (id, dateTime);
			else
				yield return UpdateGab (id, dateTime);

			yield return null;

		}

		// Insert
		public static IEnumerator InsertGab(string id, DateTime dateTime)
		{
			var insertDone = false;
			var gab = new Gabs (id, dateTime);

			// The callback sets the flag whatever success holds, so the wait also ends on failure;
			// the result is never checked.
			AzureDatabaseUtilities.InsertEntryWithResult<Gabs> (gab, (success) => 
				{
					insertDone = true;
				});

			while (!insertDone)
				yield return new WaitForEndOfFrame ();

			yield return null;
		}

		// Update
		public static IEnumerator UpdateGab(string id, DateTime dateTime)
		{
			// Workaround Android
			if ((Application.platform == RuntimePlatform.Android) || (Application.isEditor && AzureService.simulateAndroid))
			{
				// On Android, or in the editor with simulateAndroid set, an update is done as a
				// delete followed by an insert of a fresh row.
				yield return DeleteGab (id);
				yield return InsertGab (id, dateTime);
			}
			else
			{
				var updateDone = false;
				var gab = new Gabs (id, dateTime);

				AzureDatabaseUtilities.UpdateEntryWithResult<Gabs> (gab, (success) => 
					{
						updateDone = true;
					});

				while (!updateDone)
					yield return new WaitForEndOfFrame ();
			}
			yield return null;
		}

		/// <summary>
		/// A static field rather than a local, so all DeleteGab calls share this one flag.
		/// </summary>
		static bool deleteDone = true;
		// Delete
		public static IEnumerator DeleteGab(string id)
		{
			deleteDone = false;
			AzureDatabaseUtilities.DeleteEntryWithResult<Gabs> (id, (success) => 
				{
					deleteDone = true;
				});

			while (!deleteDone)
				yield return new WaitForEndOfFrame ();

			yield return null;
		}

		// Select
		public static IEnumerator SelectGab(string id)
		{
			var selectDone = false;
			selectedGabs [id] = null;

			AzureDatabaseUtilities.SelectByIDWithResult<Gabs> (id, (result) => 
				{
					selectDone = true;
					// Stores whatever the select returns, null included.
					selectedGabs [id] = result;
				});

			while (!selectDone)
				yield return new WaitForEndOfFrame ();

			yield return null;
		}

	}
}
