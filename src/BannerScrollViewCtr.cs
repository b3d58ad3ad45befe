/*
 * A ScrollRect that snaps its content to whole pages when a drag ends. The page width is the cell
 * width plus the horizontal spacing of the GridLayoutGroup on the content. On release the content
 * jumps to the nearest page, or one page further along a quick flick.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BannerScrollViewCtr : ScrollRect
{
    float pageWidth;

    int prevPageIndex;

    protected override void Awake()
    {
        base.Awake();

        GridLayoutGroup layoutGroup = content.GetComponent<GridLayoutGroup>();
        pageWidth = layoutGroup.cellSize.x + layoutGroup.spacing.x;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);

        StopMovement();

        // With a page width of 760 and x at -1100, -1100/760 ≈ -1.45 rounds to page -1.
        int pageIndex = Mathf.RoundToInt(content.anchoredPosition.x / pageWidth);

        // If rounding left the page unchanged but the last pointer delta was at least 5 units, a
        // short flick still moves one page in that delta's direction.
        if (pageIndex == prevPageIndex && Mathf.Abs(eventData.delta.x) >= 5f)
        {
            pageIndex += (int)Mathf.Sign(eventData.delta.x);
        }

        float x = pageIndex * pageWidth;
        content.anchoredPosition = new Vector2(x, content.anchoredPosition.y);
        prevPageIndex = pageIndex;
    }
}
