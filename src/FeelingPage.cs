using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class FeelingPage : MonoBehaviour
{
    [SerializeField] GameObject feelingIconPrefab;

    bool cellsShrunk;

    public void Init(List<Model> models)
    {
        // Always removes child 0; DestroyImmediate updates childCount immediately.
        int nbChildren = transform.childCount;
        for (int i = 0; i < nbChildren; i++)
        {
            DestroyImmediate(transform.GetChild(0).gameObject);
        }

        foreach (Model model in models)
        {
            GameObject feelingIcon = Instantiate(feelingIconPrefab);
            feelingIcon.GetComponent<FeelingIcon>().Init(model);
            feelingIcon.transform.SetParent(transform);
            feelingIcon.transform.localScale = Vector3.one;
        }

        Canvas canvas = GetComponentInParent<Canvas>();
        RectTransform rt = canvas.transform as RectTransform;
        float ratio = rt.rect.height / rt.rect.width;
        // Canvases less than 1.5 times taller than wide shrink cells to 75%, once per page, so
        // a page initialised again keeps its cell size; for example 2048/1536 ≈ 1.33.
        if(ratio < 1.5f && !cellsShrunk)
        {
            GetComponent<GridLayoutGroup>().cellSize *= 0.75f;
            cellsShrunk = true;
        }
    }
}
