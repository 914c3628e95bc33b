/*
 * On each enable, fills the RawImage from Temp.me.getPP() or, failing that, downloads through
 * UsersUtilities.GetPP, saves the picture as a JPG named by Temp.me.id and shows it.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using AzureDatabase;

public class MyPP : MonoBehaviour {

    private RawImage rawImage;

    private void OnEnable()
    {
        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        rawImage = GetComponent<RawImage>();

        if (rawImage.texture == null)
        {
            rawImage.texture = Temp.me.getPP();
        }

        if (rawImage.texture == null)
        {
            yield return UsersUtilities.GetPP(Temp.me.id);
            // Without an entry for this id the texture stays null and the tint is kept.
            if (UsersUtilities.dowloadedPPs.ContainsKey(Temp.me.id))
            {
                File.WriteAllBytes(Application.persistentDataPath + "/" + Temp.me.id + ".jpg", UsersUtilities.dowloadedPPs[Temp.me.id].EncodeToJPG());
                // The 128x128 size is only initial; LoadImage resizes the texture to the decoded
                // image.
                Texture2D tex = new Texture2D(128, 128);
                tex.LoadImage(UsersUtilities.dowloadedPPs[Temp.me.id].EncodeToJPG());
                rawImage.texture = tex;
            }
        }

        if (rawImage.texture != null && rawImage.color != Color.white)
        {
            rawImage.color = Color.white;
        }

        yield return null;
    }

}
