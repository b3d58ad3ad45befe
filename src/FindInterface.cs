/*
 * Walks up from a transform's parent to the root, passing every component of type T on each
 * ancestor, nearest first, to the action; the transform's own components are skipped.
 */
using System;
using UnityEngine;

/// <summary>
/// 親のイベントハンドラを探して処理を渡す
/// </summary>
public static class FindInterface
{
    /// <summary>
    /// transform の親をたどり、型 T のハンドラすべてに action を渡す
    /// </summary>
    public static void DoParentEventSystemHandler<T>(Transform self, Action<T> action) where T : class
    {
        Transform parent = self.parent;
        while (parent != null)
        {
            foreach (var component in parent.GetComponents<Component>())
            {
                if (component is T handler)
                    action(handler);
            }
            parent = parent.parent;
        }
    }
}
