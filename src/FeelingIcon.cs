/*
 * Shows one model in the book as an icon, with its sprite, tinted labels, name and optional new
 * and lock badges. Tapping it opens the model in AR when unlocked. Otherwise it shows the hint of
 * the trophy registered under the model's name, if there is one. Update removes the lock badge as
 * soon as the model becomes unlocked while the icon is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class FeelingIcon : MonoBehaviour
{
    [SerializeField]
    Image iconImage;

    [SerializeField]
    Image[] labelImages;
    [SerializeField]
    Text labelText;

    [SerializeField]
    GameObject newIndicator;
    [SerializeField]
    GameObject lockIndicator;

    Model model;

    public void Init(Model _model)
    {
        model = _model;

        iconImage.sprite = model.icon;

        for (int i = 0; i < labelImages.Length; i++)
        {
            labelImages[i].color = model.color;
        }

        // A model without a name takes its prefab's name, written back to the model, so the
        // trophyForModel lookup in Select uses that name.
        if (string.IsNullOrEmpty(model.name))
        {
            model.name = model.prefab.name;
        }
        labelText.text = model.name;

        if (newIndicator != null)
        {
            if (model.isNew)
            {
                newIndicator.SetActive(true);
            }
            else
            {
                newIndicator.SetActive(false);
            }
        }

        if (lockIndicator != null)
        {
            // A locked model shows the lock badge and hides its name.
            if (!model.unlocked)
            {
                lockIndicator.SetActive(true);
                labelText.enabled = false;
            }
            else
            {
                lockIndicator.SetActive(false);
                labelText.enabled = true;
            }
        }
    }

    public void Select()
    {
        if (model.unlocked)
        {
            Hub.ShowAR(model);
        }
        else if (TrophiesManager.trophyForModel.ContainsKey(model.name))
        {
            TrophiesManager.trophyForModel[model.name].ShowHint();
        }
    }

    void Update()
    {
        // Watches only the change from locked to unlocked while the icon is alive.
        if (lockIndicator != null && lockIndicator.activeSelf && model.unlocked)
        {
            lockIndicator.SetActive(false);
            labelText.enabled = true;
        }
    }
}
