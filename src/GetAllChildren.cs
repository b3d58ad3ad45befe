/*
 * Collects every descendant of a GameObject, active or not, into one list in depth-first order,
 * with each child listed before its own children; the root itself is left out, so a childless
 * object yields an empty list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class GetAllChildren{
	public static List<GameObject> GetAll(this GameObject obj){
		List<GameObject> allChildren = new List<GameObject> ();
		GetChildren (obj, ref allChildren);
		return allChildren;
	}

	public static void GetChildren(GameObject obj, ref List<GameObject> allChildren){
		// obj's own transform: GetComponentInChildren finds nothing on an inactive object.
		Transform children = obj.transform;
		if (children.childCount == 0) {
			return;
		}
		foreach (Transform pick in children) {
			allChildren.Add (pick.gameObject);
			GetChildren (pick.gameObject, ref allChildren);
		}
	}
}
