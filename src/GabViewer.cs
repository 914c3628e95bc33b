/*
 * Shows a preview of a gab by id and can play its video full screen. StartLoadingGab cancels any
 * earlier load and its loading indicator. LoadGab then has GabsUtility download the gab if needed,
 * waits for the miniature path, loads that file into a reused texture, and waits for the video
 * path before removing the indicator. PlayGab plays the video of the id requested last, once its
 * path is known.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using AzureDatabase;

public class GabViewer : MonoBehaviour {
    [SerializeField]
    private GameObject loadingPrefab;
    private GameObject loadingGO;

    [SerializeField]
    private RawImage rawImage;

    private string currentid;

    private Texture2D texture;

    private bool isLoading;

    public void StartLoadingGab(string id)
    {
        // This ends an earlier LoadGab. Its loading indicator would otherwise stay, so it is
        // destroyed next.
        StopAllCoroutines();
        if (loadingGO != null)
        {
            Destroy(loadingGO);
        }
        currentid = id;
        StartCoroutine(LoadGab(id));
    }

    IEnumerator LoadGab(string id)
    {
        isLoading = true;
        if (texture == null)
        {
            // A single texture is created once and reused. LoadImage resizes it from 1x1 to the
            // image's size.
            texture = new Texture2D(1, 1);
        }
        loadingGO = Instantiate(loadingPrefab);

        yield return GabsUtility.DownloadGabIfNeeded(id, this);

        // Polls once per frame until the download has set the miniature path for this id.
        while (string.IsNullOrEmpty(GabsUtility.miniaturePaths[id])) { yield return new WaitForEndOfFrame(); }
        // If the file doesn't exist, the preview keeps its last image.
        if (!string.IsNullOrEmpty(GabsUtility.miniaturePaths[id]) && File.Exists(GabsUtility.miniaturePaths[id]))
        {
            texture.LoadImage(File.ReadAllBytes(GabsUtility.miniaturePaths[id]));
            // The texture is assigned only when the RawImage isn't already showing it.
            if (rawImage.texture != texture)
            {
                rawImage.texture = texture;
            }
        }

        // The indicator stays until the video path is known, which is what PlayGab needs.
        while (string.IsNullOrEmpty(GabsUtility.gabPaths[id])) { yield return new WaitForEndOfFrame(); }

        Destroy(loadingGO);
        isLoading = false;
        yield return null;
    }

    public void PlayGab()
    {
        // Nothing plays until LoadGab's download has set a path for currentid.
        if (GabsUtility.gabPaths != null && !string.IsNullOrEmpty(GabsUtility.gabPaths[currentid]))
        {
            Handheld.PlayFullScreenMovie("file://" + GabsUtility.gabPaths[currentid]);
        }
    }

    void OnDestroy()
    {
        // The preview texture was made here, so it goes with the viewer.
        if (texture != null)
        {
            Destroy(texture);
        }
    }
}
