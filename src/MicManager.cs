/*
 * Checks the active scene each frame until it is named "AR", then turns on AndroidCapture audio
 * once; EnableMic and DisableMic set that static flag directly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MicManager : MonoBehaviour {

    private bool init = false;

    void Update()
    {
        if (!init)
        {
            if (SceneManager.GetActiveScene().name == "AR")
            {
                init = true;
                EnableMic();
                Debug.Log("Enable Mic");
            }
        }
    }

    public void EnableMic()
    {
        AndroidCapture.useAudio = true;
    }

    public void DisableMic()
    {
        AndroidCapture.useAudio = false;
    }
}
