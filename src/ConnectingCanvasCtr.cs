/*
 * Holds two child overlays, Content and Createing. Awake hides both, and callers then show or hide
 * each one on its own through ActiveConect and ActiveCreateing.
 */
using UnityEngine;

public class ConnectingCanvasCtr : MonoBehaviour
{
	public GameObject Content;
	public GameObject Createing;


	void Awake()
	{
		if (Content == null)
		{
			// Unassigned inspector fields fall back to children found by name; if such a child is
			// absent, `.gameObject` throws here.
			Content = gameObject.transform.Find("Content").gameObject;
		}
		if (Createing == null)
		{
			Createing = gameObject.transform.Find("Createing").gameObject;
		}

        if (Content.activeSelf)
        {
            Content.SetActive(false);
        }

        if (Createing.activeSelf)
        {
            Createing.SetActive(false);
        }
    }

    public void ActiveConect(bool active)
    {
        Content.SetActive(active);
    }

    public void ActiveCreateing(bool active)
    {
        Createing.SetActive(active);
    }


}
