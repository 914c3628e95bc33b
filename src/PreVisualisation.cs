/*
 * Drives the preview shown after a photo or video is captured, through a single instance set in
 * Awake. InitWithPhoto and InitWithVideo activate the object and start a coroutine that waits
 * briefly for the captured file. It then shows the preview image, hides AR and reports the
 * creation to ValnevioAmplitude and user stats; Close reverses the display. Save and the ShareWith
 * methods hand currentFilePath to Android helpers, and the ShareWith methods raise OnSharing,
 * which ShareDone handles so each path counts once per service. The static isOpen and isWaiting
 * flags stop a second preview from opening, and an overlay from StartLoading is removed after four
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AzureDatabase;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class PreVisualisation : MonoBehaviour
{
    #region static
    /// <summary>
    /// Set in Awake, which Unity runs only once the GameObject has been active; the static Init
    /// methods use it without a null check.
    /// </summary>
    public static PreVisualisation instance;

    /// <summary>
    /// Delegate called when a photo/video is shared
    /// </summary>
    /// <param name="mediaPath">Media path.</param>
    /// <param name="service">Service name.</param>
    /// <param name="isVideo">Whether the media is a video.</param>
    /// <param name="hasText">Whether a text was added.</param>
    /// <param name="recordingTime">Recording time.</param>
    public delegate void ShareDoneAction(string mediaPath, string service, bool isVideo, bool hasText, float recordingTime);
    /// <summary>
    /// Raised only by the ShareWith methods; Share does not raise it.
    /// </summary>
    public static event ShareDoneAction OnSharing;

    /// <summary>
    /// Maps a service label to the file paths already shared there; because it is static, it
    /// outlives the component.
    /// </summary>
    public static Dictionary<string, List<string>> alreadyShared = new Dictionary<string, List<string>>();

    // This enumeration manages the kind of medium that we could preview (PHOTO or VIDEO).
    public enum MediaType
    {
        PHOTO,
        VIDEO
    };

    //Public static variables
    public static bool isWaiting = false;
    /// <summary>
    /// Set at the start of a preview request and cleared by Close or by a timeout.
    /// </summary>
    public static bool isOpen = false;
    #endregion

    #region Unity Inspector
    [SerializeField]
    private RawImage videoRawImage;
    private VideoPlayer videoPlayer;
    [SerializeField]
    private GameObject background;
    [SerializeField]
    private GameObject loadingPrefab;
    [SerializeField]
    private bool disableKudanCamera;
    [SerializeField]
    private Camera preVisualisationCamera;
    /// <summary>
    /// Instantiated after each Save when it is assigned.
    /// </summary>
    [SerializeField]
    private GameObject savePopupPrefab;
    #endregion

    #region public variables
    public static string currentFilePath;
    #endregion

    #region private variables
    private MediaType currentMediaType = MediaType.PHOTO;
    /// <summary>
    /// DateTime.MinValue means no loading overlay is being timed.
    /// </summary>
    private DateTime startLoadingTime = DateTime.MinValue;
    private GameObject loadingGO = null;
    private bool videoIsPlaying = false;
    /// <summary>
    /// Written by WaitForFile and read by the Init coroutines right after it.
    /// </summary>
    private bool timeOut = false;
    /// <summary>
    /// How many seconds of game time WaitForFile keeps polling for the file.
    /// </summary>
    private const float maxWaitingTime = 1f;
    #endregion

    #region Unity Main methods
    void Awake()
    {
        instance = this;
    }


    void Start()
    {
        // OnSharing is static, so this subscription and its removal in OnDestroy keep a destroyed
        // component from being called.
        OnSharing += ShareDone;
    }

    void OnDestroy()
    {
        OnSharing -= ShareDone;
    }

    /// <summary>
    /// Does nothing when no instance has awoken.
    /// </summary>
    public static void StartLoading()
    {
        if(instance != null)
        {
            instance._StartLoading();
        }
    }

    public void _StartLoading()
    {
        startLoadingTime = DateTime.Now;
        // Only one overlay exists at a time; calling again just restarts its four-second timer.
        if(loadingGO == null && loadingPrefab != null)
            loadingGO = Instantiate(loadingPrefab) as GameObject;
    }

    public void StopLoading()
    {
        if(loadingGO != null)
            Destroy(loadingGO);
        startLoadingTime = DateTime.MinValue;
    }

    void Update()
    {
        if(loadingGO != null)
        {
            // An overlay started at t = 0 is removed on the first Update after t = 4 s; Update
            // runs only while this component is active and enabled.
            if((DateTime.Now - startLoadingTime).TotalSeconds > 4f)
            {
                StopLoading();
            }
        }
    }
    #endregion

    #region public methods

    public static void InitWithPhoto(string filePath)
    {
        // StartCoroutine needs an active GameObject, so the object is activated first.
        if (!instance.gameObject.activeSelf)
        {
            // Switch On the Preview
            instance.gameObject.SetActive(true);
        }

        instance.StartCoroutine(instance._InitWithPhoto(filePath));
    }

    public IEnumerator _InitWithPhoto(string filePath)
    {
        // A request that arrives while a wait is running or a preview is open is dropped, not
        // queued.
        if(!isWaiting && !isOpen)
        {
            // isOpen is set before the wait, so a request that arrives during the wait is
            // rejected.
            isOpen = true;
            background.SetActive(true);
            yield return WaitForFile(filePath);
            StopLoading();
            // Runs whether or not the file arrived.
            InvisbleOnRecord.ShowInvisibles();
            if(!timeOut)
            {
                Hub.HideAR();
                currentFilePath = filePath; 

                currentMediaType = MediaType.PHOTO;

                // PlayVideo also shows the still image for photos.
                PlayVideo();

                GetComponent<ChildrenVisibility>().Show();
                Debug.Log("Branch link generation");
                ValnevioBranch.SetShareText(PreVisualisation.MediaType.PHOTO);
                // A photo has no recording time, so 0 is passed.
                ValnevioAmplitude.Creation(HologramManager.currentHologramName, false, string.IsNullOrEmpty(TextManager.currentText), 0f);
                UserStatsUtilities.StartIncrementCreation(this);
            }
            else
            {
                // On timeout the preview is undone and isOpen is cleared, so a later request can
                // try again.
                Debug.Log(filePath + " doesn't exist");
                background.SetActive(false);
                isOpen = false;
            }
        }
        yield return null;
    }

    public static void InitWithVideo(string filePath)
    {
        if (!instance.gameObject.activeSelf)
        {
            instance.gameObject.SetActive(true);
        }
        instance.StartCoroutine(instance._InitWithVideo(filePath));
    }

    /// <summary>
    /// Same flow as _InitWithPhoto, but it marks the media as VIDEO and reports
    /// ScreenshotTaker.recordingTime.
    /// </summary>
    public IEnumerator _InitWithVideo(string filePath)
    {
        if(!isWaiting && !isOpen)
        {
            isOpen = true;
            background.SetActive(true);
            yield return WaitForFile(filePath);
            StopLoading();
            InvisbleOnRecord.ShowInvisibles();

            if(!timeOut)
            {
                Hub.HideAR();
                currentFilePath = filePath;


                currentMediaType = MediaType.VIDEO;

                PlayVideo();

                GetComponent<ChildrenVisibility>().Show();
                Debug.Log("Branch link generation");
                ValnevioBranch.SetShareText(PreVisualisation.MediaType.VIDEO);
                ValnevioAmplitude.Creation(HologramManager.currentHologramName, true, string.IsNullOrEmpty(TextManager.currentText), ScreenshotTaker.recordingTime);
                UserStatsUtilities.StartIncrementCreation(this);
            }
            else
            {
                Debug.Log(filePath + " doesn't exist");
                background.SetActive(false);
                isOpen = false;
            }
        }
        yield return null;
    }

    /// <summary>
    /// For both media types, shows persistentDataPath/Temp.jpg in videoRawImage, not
    /// currentFilePath; ReadAllBytes throws if that file is missing.
    /// </summary>
    public void PlayVideo()
    {
        if(videoRawImage.texture != null)
        {
            // The previous texture is destroyed first, so repeated previews don't pile up
            // textures.
            Destroy(videoRawImage.texture);
        }
        // LoadImage resizes the texture to the decoded image, so the 1x1 size is only a starting
        // value.
        Texture2D tex = new Texture2D(1, 1);
        tex.LoadImage(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "Temp.jpg")));
        videoRawImage.texture = tex;

        if(!videoRawImage.enabled)
            videoRawImage.enabled = true;
        // White leaves the texture's colours untinted.
        videoRawImage.color = Color.white;
    }

    /// <summary>
    /// Waits a frame, prepares the player and checks each frame until it is prepared, then plays;
    /// if the player becomes null at any point, it stops quietly.
    /// </summary>
    private IEnumerator PlayWhenReady()
    {
        yield return new WaitForEndOfFrame();
        if(videoPlayer != null)
            videoPlayer.Prepare();
        while(videoPlayer != null && !videoPlayer.isPrepared)
        {
            yield return new WaitForEndOfFrame();
        }
        if(videoPlayer != null)
            videoPlayer.Play();
        yield return null;
    }

    public void PlayFullScreen()
    {
        Handheld.PlayFullScreenMovie("file://" + currentFilePath);
    }

    public void PauseVideo()
    {
        if (videoIsPlaying && videoPlayer != null)
            videoPlayer.Pause();
    }

    public void ResumeVideo()
    {
        if(videoPlayer != null)
            videoPlayer.Play();
    }

    /// <summary>
    /// Mute and UnMute need an AudioSource on this GameObject.
    /// </summary>
    public void Mute()
    {
        GetComponent<AudioSource>().mute = true;
    }

    public void UnMute()
    {
        GetComponent<AudioSource>().mute = false;
    }

    public void StopVideo()
    {
    }

    public void Close()
    {
        // Does nothing unless a preview is open.
        if(isOpen)
        {
            StopVideo();

            Hub.ShowAR();

            GetComponent<ChildrenVisibility>().Hide();
            isOpen = false;
        }
    }
    #endregion

    #region private methods
    /// <summary>
    /// Checks once per frame, taking deltaTime off maxWaitingTime, which gives about 60 checks at
    /// 60 fps. If the file already exists, the loop is skipped and timeOut stays false.
    /// </summary>
    private IEnumerator WaitForFile(string filePath)
    {
        isWaiting = true;
        timeOut = false;

        float t = maxWaitingTime;
        FileInfo fi = new FileInfo(filePath);
        while ((fi == null || !fi.Exists) && t > 0f)
        {
            yield return new WaitForEndOfFrame();
            t -= Time.deltaTime;
            fi = new FileInfo(filePath);
        }

        // The result depends on t, not on the file, so a file that appears on the very frame t
        // reaches zero still counts as a timeout.
        if (t <= 0f)
        {
            timeOut = true;
        }
        else
        {
            timeOut = false;
        }

        isWaiting = false;
        yield return null;
    }

    /// <summary>
    /// Saves to the gallery with a video flag that matches currentMediaType and reports the save.
    /// It counts the save in user stats on every call, whereas ShareDone counts a share only once
    /// per path and service.
    /// </summary>
    public void Save()
    {
        switch (currentMediaType)
        {
            case MediaType.PHOTO:
                AndroidSocialSharing.SaveInGallery(currentFilePath, false);
                ValnevioAmplitude.Save(HologramManager.currentHologramName, "Photo", !string.IsNullOrEmpty(TextManager.currentText), ScreenshotTaker.recordingTime);
                break;
            case MediaType.VIDEO:
                AndroidSocialSharing.SaveInGallery(currentFilePath, true);
                ValnevioAmplitude.Save(HologramManager.currentHologramName, "Video", !string.IsNullOrEmpty(TextManager.currentText), ScreenshotTaker.recordingTime);
                break;
        }
        UserStatsUtilities.StartIncrementSave(this);
        if(savePopupPrefab != null)
            Instantiate(savePopupPrefab);
    }

    /// <summary>
    /// Uses AndroidCapture instead of AndroidSocialSharing and raises no OnSharing, so ShareDone
    /// never records these shares.
    /// </summary>
    public void Share()
    {
        bool isVideo = false;
        switch (currentMediaType)
        {
            case MediaType.PHOTO:
                isVideo = false;
                break;
            case MediaType.VIDEO:
                isVideo = true;
                break;
        }
        string currentName = HologramManager.currentHologramName;
        if (isVideo)
        {
            AndroidCapture.ShareVideo(currentFilePath);
        }
        else
        {
            AndroidCapture.SharePhoto(currentFilePath);
        }
    }

    /// <summary>
    /// Passes the identifier "katana" to ShareVia and reports the share as "Facebook"; the other
    /// ShareWith methods follow the same pattern, each with its own identifier and label.
    /// </summary>
    public void ShareWithFacebook()
    {
        bool isVideo = false;
        switch (currentMediaType)
        {
            case MediaType.PHOTO:
                isVideo = false;
                break;
            case MediaType.VIDEO:
                isVideo = true;
                break;
        }
        AndroidSocialSharing.ShareVia(currentFilePath, "katana", isVideo);
        // Raised as soon as ShareVia returns; nothing here checks whether the user finished the
        // share.
        if(OnSharing != null)
            OnSharing(currentFilePath, "Facebook", isVideo, !string.IsNullOrEmpty(TextManager.currentText), ScreenshotTaker.recordingTime);
    }

    public void ShareWithMessenger()
    {
        bool isVideo = false;
        switch (currentMediaType)
        {
            case MediaType.PHOTO:
                isVideo = false;
                break;
            case MediaType.VIDEO:
                isVideo = true;
                break;
        }
        AndroidSocialSharing.ShareVia(currentFilePath, "messenger", isVideo);
        if(OnSharing != null)
            OnSharing(currentFilePath, "Messenger", isVideo, !string.IsNullOrEmpty(TextManager.currentText), ScreenshotTaker.recordingTime);
    }

    public void ShareWithSnapchat()
    {
        bool isVideo = false;
        switch (currentMediaType)
        {
            case MediaType.PHOTO:
                isVideo = false;
                break;
            case MediaType.VIDEO:
                isVideo = true;
                break;
        }
        AndroidSocialSharing.ShareVia(currentFilePath, "snap", isVideo);
        if(OnSharing != null)
            OnSharing(currentFilePath, "Snapchat", isVideo, !string.IsNullOrEmpty(TextManager.currentText), ScreenshotTaker.recordingTime);
    }

    public void ShareWithInstagram()
    {
        bool isVideo = false;
        switch (currentMediaType)
        {
            case MediaType.PHOTO:
                isVideo = false;
                break;
            case MediaType.VIDEO:
                isVideo = true;
                break;
        }
        AndroidSocialSharing.ShareVia(currentFilePath, "insta", isVideo);
        if(OnSharing != null)
            OnSharing(currentFilePath, "Instagram", isVideo, !string.IsNullOrEmpty(TextManager.currentText), ScreenshotTaker.recordingTime);
    }

    public void ShareWithTwitter()
    {
        bool isVideo = false;
        switch (currentMediaType)
        {
            case MediaType.PHOTO:
                isVideo = false;
                break;
            case MediaType.VIDEO:
                isVideo = true;
                break;
        }
        AndroidSocialSharing.ShareVia(currentFilePath, "twi", isVideo);
        if(OnSharing != null)
            OnSharing(currentFilePath, "Twitter", isVideo, !string.IsNullOrEmpty(TextManager.currentText), ScreenshotTaker.recordingTime);
    }

    public void ShareWithWhatsapp()
    {
        bool isVideo = false;
        switch (currentMediaType)
        {
            case MediaType.PHOTO:
                isVideo = false;
                break;
            case MediaType.VIDEO:
                isVideo = true;
                break;
        }
        AndroidSocialSharing.ShareVia(currentFilePath, "wha", isVideo);
        if(OnSharing != null)
            OnSharing(currentFilePath, "Whatsapp", isVideo, !string.IsNullOrEmpty(TextManager.currentText), ScreenshotTaker.recordingTime);
    }

    public void ShareWithMessage()
    {
        bool isVideo = false;
        switch (currentMediaType)
        {
            case MediaType.PHOTO:
                isVideo = false;
                break;
            case MediaType.VIDEO:
                isVideo = true;
                break;
        }
        // The SMS path uses ShareViaMessage, which takes no service identifier.
        AndroidSocialSharing.ShareViaMessage(currentFilePath, isVideo);
        if(OnSharing != null)
            OnSharing(currentFilePath, "SMS", isVideo, !string.IsNullOrEmpty(TextManager.currentText), ScreenshotTaker.recordingTime);
    }

    /// <summary>
    /// Records the first share of a path to a service and ignores repeats. Sharing one file to
    /// Facebook twice and then to Twitter gives two ValnevioAmplitude events and two stat
    /// increments.
    /// </summary>
    private void ShareDone(string gabPath, string service, bool isVideo, bool hasText, float recordingTime)
    {
        // Recreated here in case the public static field was set to null.
        if(alreadyShared == null)
            alreadyShared = new Dictionary<string, List<string>>();

        if(!alreadyShared.ContainsKey(service))
            alreadyShared.Add(service, new List<string>());

        if(!alreadyShared[service].Contains(gabPath))
        {
            alreadyShared[service].Add(gabPath);

            string currentName = HologramManager.currentHologramName;
            if(!isVideo)
                ValnevioAmplitude.Sharing(currentName, "Photo", service, hasText, recordingTime);
            else
                ValnevioAmplitude.Sharing(currentName, "Video", service, hasText, recordingTime);
            UserStatsUtilities.StartIncrementSharing(this);
        }
    }
    #endregion

    #region AzureDatabase
    public void StartShareOnAzure()
    {
        StartCoroutine(ShareOnAzure());
    }

    /// <summary>
    /// Uses its own loading object rather than loadingGO, so the four-second cutoff in Update does
    /// not apply; the object stays until UploadGab finishes.
    /// </summary>
    private IEnumerator ShareOnAzure()
    {
        GameObject loading = Instantiate(loadingPrefab) as GameObject;
        yield return GabsUtility.UploadGab(this);
        Destroy(loading);
        yield return null;
    }
    #endregion
}
