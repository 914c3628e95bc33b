/*
 * Builds a horizontally scrolling book of model pages and snaps the scroll to one page at a time.
 * A coroutine started in Start measures how many icons fit on a page. It puts the trophy models on
 * the first page, new models at the front of the second page, and the rest after them. It then
 * sizes the container and shows page 1. Update watches the drag: on release while the content is
 * still moving, it focuses the neighbouring page in the drag direction. MoveTo animates the slide,
 * and a row of indicator images marks the current page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public partial class FeelingBook : MonoBehaviour
{
    [SerializeField] GameObject feelingPagePrefab;

    bool on;

    bool isMoving;

    Vector3 initLocalPosition;
    Vector3 lastLocalPosition;

    float scrollSpeed;
    float lastScrollSpeed;

    int currentSelection;
    bool wasClicked;

    [SerializeField] float minSpeed = 10f;
    [SerializeField] float distanceThreshold = 10f;

    [SerializeField] Transform indicatorParent;
    [SerializeField] Sprite selectedIndicator;
    [SerializeField] Sprite notSelectedIndicator;

    void Start()
    {
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        //Init first page to calculate size of cell
        GameObject firstFeelingPage = Instantiate(feelingPagePrefab);
        firstFeelingPage.transform.SetParent(transform);
        firstFeelingPage.transform.localScale = Vector3.one;

        // Waits until the end of the frame so the new page's grid has a laid-out rect before it is
        // measured.
        yield return new WaitForEndOfFrame();
        GridLayoutGroup feelingPageGrid = firstFeelingPage.GetComponentInChildren<GridLayoutGroup>();

        // Both counts truncate. A 900-wide grid with 200-wide cells and 20 spacing gives 900/220 =
        // 4 columns; 4 columns by 3 lines make 12 icons per page.
        int nbColumns = (int)(feelingPageGrid.GetComponent<RectTransform>().rect.width / (feelingPageGrid.cellSize.x + feelingPageGrid.spacing.x));
        int nbLines = (int)(feelingPageGrid.GetComponent<RectTransform>().rect.height / (feelingPageGrid.cellSize.y + feelingPageGrid.spacing.y));
        int nbModelsPerPage = nbColumns * nbLines;

        //Create pages
        List<Model> allModels = ModelsManager.models.Values.ToList();
        List<Model> trophyModels = new List<Model>();

        List<Model> pageModels = new List<Model>();
        // Trophies come first, so a model that is both a trophy and new goes only to the trophy
        // page.
        for (int i = 0; i < allModels.Count; i++)
        {
            if (allModels[i].isTrophy)
            {
                trophyModels.Add(allModels[i]);
            }
            else if(allModels[i].isNew)
            {
                pageModels.Add(allModels[i]);
            }
        }

        foreach (Model m in trophyModels)
        {
            allModels.Remove(m);
        }

        foreach (Model m in pageModels)
        {
            allModels.Remove(m);
        }
        // The first page gets every trophy model, whatever nbModelsPerPage allows.
        firstFeelingPage.GetComponent<FeelingPage>().Init(trophyModels);

        // New models alone still make a page.
        while (allModels.Count > 0 || pageModels.Count > 0)
        {
            GameObject feelingPage = Instantiate(feelingPagePrefab);
            feelingPage.transform.SetParent(transform);
            feelingPage.transform.localScale = Vector3.one;

            // Tops the page up to nbModelsPerPage from the front of the remaining models. With 12
            // per page, 5 new models and 30 others, the pages get 5+7, then 12, then 11. If the
            // new models alone exceed a page, none are added and all of them stay on that one
            // page.
            for (int i = nbModelsPerPage - pageModels.Count; i > 0 && allModels.Count > 0; i--)
            {
                pageModels.Add(allModels[0]);
                allModels.RemoveAt(0);
            }
            feelingPage.GetComponent<FeelingPage>().Init(pageModels);
            // A new empty list lets the loop stop once allModels is exhausted.
            pageModels = new List<Model>();
        }

        // Called after every page exists, so there is one indicator per child page, the trophy
        // page included.
        InitIndicator();

        //Change width
        int nbPages = transform.childCount;
        // Width is |left padding| + pages × (spacing + cell width) + |right padding|. For example,
        // 3 pages with 800-wide cells, 40 spacing and 100 padding on each side give 2720.
        float totalWidth = Mathf.Abs(GetComponent<GridLayoutGroup>().padding.left) + nbPages * (GetComponent<GridLayoutGroup>().spacing.x + GetComponent<GridLayoutGroup>().cellSize.x) + Mathf.Abs(GetComponent<GridLayoutGroup>().padding.right);
        GetComponent<RectTransform>().sizeDelta = new Vector2(totalWidth, GetComponent<RectTransform>().sizeDelta.y);

        initLocalPosition = new Vector3(GetComponent<GridLayoutGroup>().padding.left * 0.5f, 0, 0);
        lastLocalPosition = transform.localPosition;
        transform.localPosition = initLocalPosition;

        // Index 0 is the trophy page, so the book opens on the first page after it.
        FocusOn(1, true);

        // Update does nothing until this flag is set, so no snapping happens while the pages are
        // being built.
        on = true;
        yield return null;
    }

    void Update()
    {
        if (on)
        {
            // The speed is the x movement since the previous frame, in local units per frame.
            scrollSpeed = transform.localPosition.x - lastLocalPosition.x;
            lastLocalPosition = transform.localPosition;
            // Fires on the first frame after release: lastScrollSpeed is nonzero if the content
            // moved on the previous frame, and wasClicked means the button was down then. isMoving
            // keeps MoveTo's own motion from triggering another snap.
            if (Mathf.Abs(lastScrollSpeed) > 0 && !isMoving && !Input.GetMouseButton(0) && wasClicked)
            {
                // A leftward move (negative speed) goes to the next page; at either end the
                // current page is refocused instead.
                if (lastScrollSpeed < 0)
                {
                    if (currentSelection < transform.childCount - 1)
                    {
                        FocusOn(currentSelection + 1);
                    }
                    else
                    {
                        FocusOn(currentSelection);
                    }
                }
                else
                {
                    if (currentSelection > 0)
                    {
                        FocusOn(currentSelection - 1);
                    }
                    else
                    {
                        FocusOn(currentSelection);
                    }
                }
            }

            lastScrollSpeed = scrollSpeed;
            wasClicked = Input.GetMouseButton(0);
        }
    }

    public void FocusClosest()
    {
        if (transform.childCount > 0)
        {
            int index = -1;

            // Turns the scroll offset into the nearest page index by rounding. At x = -1300 with
            // 800-wide cells and 40 spacing, 1300/840 ≈ 1.55, plus 0.5 truncates to 2; the result
            // is then clamped to the page range.
            index = (int)-transform.localPosition.x;
            index = (int)(index / (GetComponent<GridLayoutGroup>().cellSize.x + GetComponent<GridLayoutGroup>().spacing.x) + 0.5f);
            if (index < 0)
            {
                index = 0;
            }
            if (index > transform.childCount - 1)
            {
                index = transform.childCount - 1;
            }
            currentSelection = index;
            FocusOn(index);
        }
    }

    public void FocusOn(int index)
    {
        FocusOn(index, false);
    }

    IEnumerator MoveTo(Vector3 newLocalPos)
    {
        isMoving = true;
        Vector3 initLocalPos = transform.localPosition;
        // A move of distanceThreshold or less changes no position and only clears isMoving.
        if (Vector3.Distance(initLocalPos, newLocalPos) > distanceThreshold)
        {
            float starttime = Time.time;
            float lastDistance = float.MaxValue;
            float deltaX = newLocalPos.x - transform.localPosition.x;
            float distance = Mathf.Abs(deltaX);
            float step;
            // The per-frame step is 100, or the last scroll speed when that is larger. A negative
            // lastScrollSpeed always takes the 100 branch. The sign then follows the direction to
            // the target.
            if(lastScrollSpeed < 100f)
            {
                step = 100f;
            }
            else
            {
                step = Mathf.Abs(lastScrollSpeed);
            }
            if (deltaX < 0)
            {
                step = -step;
            }
            bool end = false;
            while (!end)
            {
                // The final step is cut to the remaining distance: a distance of 250 with step 100
                // moves 100, 100, then 50.
                if (distance < Mathf.Abs(step))
                {
                    if (step < 0)
                    {
                        step = -distance;
                    }
                    else
                    {
                        step = distance;
                    }
                    end = true;
                }
                transform.localPosition += new Vector3(step, 0, 0);
				lastDistance = distance;
				distance = Mathf.Abs(newLocalPos.x - transform.localPosition.x);
                yield return new WaitForEndOfFrame();
            }

            // If the user has grabbed the content again mid-slide, the exact final placement is
            // skipped.
            if (!Input.GetMouseButton(0))
            {
                transform.localPosition = newLocalPos;
            }
        }
        isMoving = false;
        yield return null;
    }

    void InitIndicator()
    {
        int nbChildren = indicatorParent.transform.childCount;
        for (int i = 0; i < nbChildren; i++)
        {
            // Always destroys child 0, because DestroyImmediate shifts the remaining children down
            // each time.
            DestroyImmediate(indicatorParent.transform.GetChild(0).gameObject);
        }

        // One indicator per page, all unselected until ChangeIndicator marks currentSelection.
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject indicator = new GameObject();
            indicator.transform.SetParent(indicatorParent);
            indicator.transform.localScale = Vector3.one;
            indicator.AddComponent<Image>();
            indicator.GetComponent<Image>().sprite = notSelectedIndicator;
        }

        ChangeIndicator();
    }

    void ChangeIndicator()
    {
        for (int i = 0; i < indicatorParent.childCount; i++)
        {
            if (i == currentSelection)
            {
                indicatorParent.GetChild(i).GetComponent<Image>().sprite = selectedIndicator;
            }
            else
            {
                indicatorParent.GetChild(i).GetComponent<Image>().sprite = notSelectedIndicator;
            }
        }
    }
}
