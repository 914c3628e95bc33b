using UnityEngine;

/// <summary>
/// Button action that opens url and tells listeners which url was opened.
/// </summary>
public class OpenURL : MonoBehaviour
{
    public delegate void URLOpenedAction(string url);
    public static event URLOpenedAction OnURLOpened;

    [SerializeField]
    private string url;

    public void Open()
    {
        Application.OpenURL(url);
        if (OnURLOpened != null)
            OnURLOpened(url);
    }
}
