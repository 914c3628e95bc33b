/*
 * Copies the text of the InputField on this object into the Text inside the speech-bubble object
 * taken from HologramManager.bubble. The bubble is hidden while that text is empty and shown
 * otherwise. Init registers this component as the static instance and looks up the bubble.
 * UpdateText retries Init while the Text has not been found. currentText keeps a static copy of
 * the text so that HasText works without a reference to the component.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextManager : MonoBehaviour
{
    #region CONNECTED STUFF
    public static TextManager instance;

    /// <summary>
    /// Text prefab of the avatar's speech bubble
    /// </summary>
    GameObject textGO;
    /// <summary>
    /// Text parent prefab of the avatar's speech bubble
    /// </summary>
    GameObject textParent;

    void Awake()
    {
        Init();
    }
    #endregion
    

    void UpdateVisibility(){

		// SetActive is called only when the state has to change, so repeated calls with the same
		// text leave the bubble alone.
		if (textGO != null && textGO.GetComponent<Text>().text == string.Empty && textParent.activeSelf) {
			textParent.SetActive(false);
		}
		else if (textGO != null && textGO.GetComponent<Text>().text != string.Empty && !textParent.activeSelf) {
			textParent.SetActive(true);
		}		
				
	}

	public static void ResetText(){
		if (instance != null) {
			instance._ResetText ();
		}
	}

	public void _ResetText(){
		GetComponent<InputField> ().text = string.Empty;
        currentText = string.Empty;
        UpdateText();
	}

	public void UpdateText(){
        if (textGO == null)
        {
            Init();
        }
			if (textGO != null && textParent != null) {
			textGO.GetComponent<Text> ().text = GetComponent<InputField> ().text;
                currentText = GetComponent<InputField>().text;
                UpdateVisibility ();
			}
	}

    public void Init()
    {
        instance = this;
        textParent = HologramManager.bubble;
        if (textParent != null)
        {
            // Passing true lets the lookup find the Text even while the bubble is inactive.
            textGO = textParent.GetComponentInChildren<Text>(true).gameObject;
        }

    }


    public static bool HasText()
    {
        return !string.IsNullOrEmpty(currentText);
    }
    public static string currentText = string.Empty;


}
