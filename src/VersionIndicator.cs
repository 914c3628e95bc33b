/*
 * Keeps the Text on this object equal to Application.version, rewriting it in play and edit mode
 * whenever the two differ.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode()]
public class VersionIndicator : MonoBehaviour
{


    void Update()
    {
        if (string.IsNullOrEmpty(GetComponent<Text>().text) || GetComponent<Text>().text != Application.version)
        {
            SetText();
        }
    }

    private void SetText()
    {
        GetComponent<Text>().text = Application.version;
    }

}
