/*
 * A ScrollRect that hands drags along an axis it does not scroll to its parent's handlers. The
 * choice is made once at drag start from the first delta. It then holds for every OnDrag and for
 * OnEndDrag, and is cleared when the drag ends. OnInitializePotentialDrag is always sent both to
 * the parent and to this rect.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//スクロールしているのを、親のRectTransformに伝達する用
public class NestedScrollRect : ScrollRect {

    bool routeToParent = false;

    public override void OnInitializePotentialDrag(PointerEventData eventData)
    {
        FindInterface.DoParentEventSystemHandler<IInitializePotentialDragHandler>(transform, (parent) => { parent.OnInitializePotentialDrag(eventData); });
        base.OnInitializePotentialDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (routeToParent)
        {
            FindInterface.DoParentEventSystemHandler<IDragHandler>(transform, (parent) => { parent.OnDrag(eventData); });
        }
        else
        {
            base.OnDrag(eventData);
        }
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        // A mostly horizontal drag on a rect that does not scroll horizontally goes to the parent,
        // and so does a mostly vertical drag on one that does not scroll vertically. Equal
        // components stay with this rect.
        if (!horizontal && Math.Abs(eventData.delta.x) > Math.Abs(eventData.delta.y))
            routeToParent = true;
        else if (!vertical && Math.Abs(eventData.delta.x) < Math.Abs(eventData.delta.y))
            routeToParent = true;
        else
            routeToParent = false;

        if (routeToParent)
        {
            FindInterface.DoParentEventSystemHandler<IBeginDragHandler>(transform, (parent) => { parent.OnBeginDrag(eventData); });
        }
        else
        {
            base.OnBeginDrag(eventData);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (routeToParent)
        {
            FindInterface.DoParentEventSystemHandler<IEndDragHandler>(transform, (parent) => { parent.OnEndDrag(eventData); });
        }
        else
        {
            base.OnEndDrag(eventData);
        }
        // Cleared so that the next drag decides afresh.
        routeToParent = false;
    }
}
