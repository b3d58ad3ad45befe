/*
 * Fades a full-screen black RawImage in and out, one alpha step per frame. In auto mode a fade-out
 * waits, fires FadeOutComp, then fades back in by itself. In manual mode it stays black, can add a
 * Sub popup prefab as a child, and fires FadeOutComp; StartFadeIn must then be called to clear the
 * screen and remove that popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FadeCanvasCtr : MonoBehaviour
{
	public enum Popup
	{
		None = 0,
		DownLoad,
		Loading,
	};
        [SerializeField] private UnityEvent FadeOutComp;

	/// <summary>
	/// Alpha change per frame; at 0.01 a full fade takes about 100 frames, and the allowed range
	/// gives about 10 to 1000.
	/// </summary>
	[SerializeField] [Range(0.001f, 0.1f)] private float FadeSpeed = 0.01f;
	[SerializeField] [Range(0.1f, 3.0f)] private float WaitFadeIn = 1.0f;
	public string PrefabPathFormat = "Prefab/Canvas/Sub/{0}";

	public RawImage FadeImg;

	private GameObject PrefabObj;
	private GameObject InstansObj;
	private string PrefabPath;


    public void StartFadeOut (bool Auto = true, Popup prefab_name = Popup.None)
	{
		StartCoroutine(FadeOut(Auto, prefab_name));
	}

	private IEnumerator FadeOut(bool auto = true, Popup prefab = Popup.None)
	{

        // A null event is replaced with an empty one, so the Invoke calls below never hit null.
        if (FadeOutComp == null)
			FadeOutComp = new UnityEvent();

		FadeImg.gameObject.SetActive(true);
		for(float i = 0; i < 1.0f; i += FadeSpeed)
		{
			FadeImg.color = new Color(0,0,0,i);
			yield return null;
		}
		// Float steps can stop just short of 1, so full opacity is set explicitly.
		FadeImg.color = new Color(0,0,0,1);

		if(auto)	//auto fade out/in
		{
			yield return new WaitForSeconds(WaitFadeIn);
			FadeOutComp.Invoke();
			StartCoroutine("FadeIn");
		}
		else
		{
			if(prefab != Popup.None)
			{
				// For example, Popup.Loading gives "Prefab/Canvas/Sub/Loading".
				PrefabPath = string.Format(PrefabPathFormat, prefab);
				PrefabObj = Resources.Load(PrefabPath) as GameObject;
				InstansObj = Instantiate(PrefabObj);
				InstansObj.transform.SetParent(gameObject.transform, false);
			} 

			FadeOutComp.Invoke();
		}
	}

	public void StartFadeIn ()
	{
		StartCoroutine("FadeIn");
	}

	private IEnumerator FadeIn()
	{
		// Removes the popup instance added by a manual fade-out before the screen clears.
		Destroy(InstansObj);
		for(float i = 1.0f; i > 0; i -= FadeSpeed)
		{
			FadeImg.color = new Color(0,0,0,i);
			yield return null;
		}
		FadeImg.color = new Color(0,0,0,0);
		FadeImg.gameObject.SetActive(false);

        yield break;
    }
}
