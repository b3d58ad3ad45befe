/*
 * Slides a side menu in and out and routes its buttons to page changes. MenuCtr toggles between
 * the InMenu and OutMenu coroutines, using Play to track the direction, and relabels the buttons
 * when the user's language has changed. Every button handler first closes the menu, then asks
 * MainCanvasCtr for a page or SubCanvasCtr for a popup. The canvas controllers are found once in
 * Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenubarCanvasCtr : MonoBehaviour 
{
	private MainCanvasCtr Main_Canvas_Ctr;
	private SubCanvasCtr Sub_Canvas_Ctr;

	public GameObject MenuBar;
	private Image CloseTouchImg;

	private RectTransform MenuRectTrans;
	/// <summary>
	/// True while the menu is open or opening.
	/// </summary>
	private bool Play;
	/// <summary>
	/// Language the button labels were last set in; it starts null, so the first MenuCtr call
	/// relabels unless User_Lang is also null.
	/// </summary>
	private string Lang;

	void Awake()
	{
		Main_Canvas_Ctr = GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>();
		Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();

		MenuRectTrans = gameObject.transform.Find("MenuPop").GetComponent<RectTransform>();
		CloseTouchImg = MenuRectTrans.gameObject.transform.Find("CloseTouch").GetComponent<Image>();

		foreach (Transform tempTrans in MenuRectTrans.Find("BtnsPopup/Content").transform)
		{
			tempTrans.Find("Text").GetComponent<LabelLanguageCtr>().SetText();
		}
	}

	public void MenuCtr()
	{
		if(Lang != GameData.User_Lang)
		{
			BtnTextReload();
		}

		// Stopping the opposite coroutine first keeps the two slides from moving the panel at the
		// same time.
		if(!Play)
		{
			Play = true;
			StopCoroutine("OutMenu");
			StartCoroutine("InMenu");
		}
		else
		{
			Play = false;
			// The close-touch area is disabled at once when closing, but enabled again only after
			// InMenu reaches its end position.
			CloseTouchImg.enabled = false;
			StopCoroutine("InMenu");
			StartCoroutine("OutMenu");
		}
	}

	private void ClearMenuBar()
	{
		Play = false;
		CloseTouchImg.enabled = false;
		StopCoroutine("InMenu");
		StartCoroutine("OutMenu");
	}

	private void BtnTextReload()
	{
		Lang = GameData.User_Lang;

		foreach (Transform tempTrans in MenuRectTrans.Find("BtnsPopup/Content").transform)
		{
			tempTrans.Find("Text").GetComponent<LabelLanguageCtr>().SetText();
		}
	}

	private IEnumerator InMenu() 
	{
		// Moves 0.5 per frame through Translate until anchoredPosition.x passes 387.5, then snaps
		// to exactly (387.5, -44).
		while (MenuRectTrans.anchoredPosition.x <= 387.5f)
		{
			MenuRectTrans.Translate (0.5f, 0.0f, 0.0f);
			yield return null;
		}
		MenuRectTrans.anchoredPosition = new Vector2 (387.5f, -44.0f);
		CloseTouchImg.enabled = true;
	}

	private IEnumerator OutMenu() 
	{
		// Called even when the menu is already shut; with x at or below -10 the loop ends at once
		// and only the snap runs.
		while (MenuRectTrans.anchoredPosition.x > -10.0f)
		{
			MenuRectTrans.Translate (-0.5f, 0.0f, 0.0f);
			yield return null;
		}
		MenuRectTrans.anchoredPosition = new Vector2 (-10.0f, -44.0f);
	}

	public void OnClickShopBtn()
	{
		ClearMenuBar();
		// With fade false the Loading popup argument is ignored, so the page is built immediately.
		Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.Stone_Shop, false, false, FadeCanvasCtr.Popup.Loading);
	}

	public void OnClickNewsBtn()
	{
		ClearMenuBar();
		Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.News_text, false, false, FadeCanvasCtr.Popup.None);
	}

	public void OnClickPresentBtn()
	{
		ClearMenuBar();
		Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.Present, false, false, FadeCanvasCtr.Popup.Loading);
	}

	public void OnClickAlbumBtn()
	{
		ClearMenuBar();
		// The album opens as a sub popup over the current page instead of replacing it.
		Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.Album);
	}

	public void OnClickSettingBtn()
	{
		ClearMenuBar();
		Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.Setting, false, false, FadeCanvasCtr.Popup.Loading);
	}

	public void OnClickHelpBtn()
	{
		ClearMenuBar();
		Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.Help_text, false, false, FadeCanvasCtr.Popup.Loading);
	}
}
