/*
 * Runs a pick-up popup that offers the prologues of two books. Awake picks each sprite index and
 * title text by GameData.User_Lang: 0 for "ja", 1 for "fr", and 2 for "en" or any other language.
 * Clicking a title stores its book id, marks it as a prologue, opens the book choice popup and
 * then destroys this popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PickUpTitleCtr : MonoBehaviour
{
	public string      Senya_BookID;
	public string      Gakekoi_BookID;
	public Image	   Senya_Thum;
	public Image       Gakekoi_Thum;
	public Text        Senya_Title;
	public Text        Gakekoi_Title;
	/// <summary>
	/// Each array needs three sprites, in the order ja, fr, en, to match the indexes used in Awake.
	/// </summary>
	public Sprite[]    Senya_Spr = new Sprite[3];
	public Sprite[]    Gakekoi_Spr = new Sprite[3];

	private GameObject ContentObj;
	private SubCanvasCtr Sub_Canvas_Ctr;

	private void Awake()
	{		
		Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();

		// ActiveObjを探す。
		// コンテンツ
		ContentObj = this.gameObject.transform.Find("Content").gameObject;

		switch (GameData.User_Lang)
		{
			case "ja":
				// 千夜一夜物語
				Senya_Thum.sprite = Senya_Spr[0];
				Senya_Title.text = "千夜一夜の恋物語";
				// b駅恋
				Gakekoi_Thum.sprite = Gakekoi_Spr[0];
				Gakekoi_Title.text = "理想のカレの選び方";
				break;

			case "fr":
				// 千夜一夜物語
				Senya_Thum.sprite = Senya_Spr[1];
				Senya_Title.text = "Mille et une nuits d'amour";
				// b駅恋
				Gakekoi_Thum.sprite = Gakekoi_Spr[1];
				Gakekoi_Title.text = "Romance Hors Caméra";
				break;

			case "en":
			default:
				// 千夜一夜物語
				Senya_Thum.sprite = Senya_Spr[2];
				Senya_Title.text = "Arabian Nights Love Story";
				// b駅恋
				Gakekoi_Thum.sprite = Gakekoi_Spr[2];
				Gakekoi_Title.text = "Unscripted Romance";
				break;
		}
	}

	void Start()
	{
		PopupAnimation();
	}

	//-------------------------------------------------------------
	// ポップアップのアニメーション
	private void PopupAnimation()
	{
		iTween.ScaleFrom(ContentObj, iTween.Hash("x", 0.75f, "y", 0.75f, "time", 0.5f, "easeType", iTween.EaseType.easeOutBack));
	}

	//-------------------------------------------------------------
	// プロローグが押された時
	public void OnClickTitle(GameObject obj)
	{
		// Any object name other than the two handled here leaves Book_id unchanged, but book
		// choice still opens in prologue mode.
		switch (obj.name)
		{
			case "Senya":
				BookChoiceCtr.Book_id = Senya_BookID;
				break;
			case "Gakekoi":
				BookChoiceCtr.Book_id = Gakekoi_BookID;
				break;
			default:
				break;
		}

		BookChoiceCtr.Prologue_flg = true;

		Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.BookChoice);

		OnClickCloseBtn();
	}

	//-------------------------------------------------------------
	// 閉じるボタンが押された時
	public void OnClickCloseBtn()
	{
		Destroy(this.gameObject);
	}
}
