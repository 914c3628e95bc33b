using UnityEngine;
using UnityEngine.UI;

public partial class FeelingBook
{
    Coroutine moving;

    /// <summary>
    /// Page index sits index pages of (cell + spacing) left of initLocalPosition, which
    /// FocusClosest rounds back to index.
    /// </summary>
    public void FocusOn(int index, bool instant)
    {
        currentSelection = index;
        ChangeIndicator();

        GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
        Vector3 newLocalPos = initLocalPosition - new Vector3(index * (grid.cellSize.x + grid.spacing.x), 0, 0);

        // A move still running is dropped, and isMoving cleared, so the new target wins.
        if (moving != null)
        {
            StopCoroutine(moving);
            moving = null;
            isMoving = false;
        }

        if (instant)
        {
            transform.localPosition = newLocalPos;
        }
        else
        {
            moving = StartCoroutine(MoveTo(newLocalPos));
        }
    }
}
