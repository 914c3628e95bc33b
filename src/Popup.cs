/*
 * Fills in a message popup. A null or empty button label hides the button; otherwise the label is
 * shown and buttonAction is added as a click listener. DestroyPopup destroys the whole popup
 * object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Popup : MonoBehaviour
{
    #region Unity Inspector
    [SerializeField]
    private Text text;
    [SerializeField]
    private Button button;
    #endregion

    public void SetText(string content, string buttonText, UnityAction buttonAction)
    {
        text.text = content;
        if(string.IsNullOrEmpty(buttonText))
        {
            button.gameObject.SetActive(false);
        }
        else
        {
            button.GetComponentInChildren<Text>().text = buttonText;
            // AddListener appends, so every SetText call adds one more listener.
            button.onClick.AddListener(buttonAction);
        }
    }

    public void DestroyPopup()
    {
        Destroy(gameObject);
    }
}
