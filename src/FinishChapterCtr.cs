using UnityEngine;
using UnityEngine.UI;

public class FinishChapterCtr : MonoBehaviour
{
	public GameObject NextChapterBtnObj;
	public GameObject HomeBtnObj;
	public GameObject ContentObj;
	public Text      TitleText;
	public Text      DiscriText;
	public Text		 TicketText;
	public Sprite	 NoTicket_Spr;

	private int	      ChapterCnt;

	private void Awake()
	{
		// ポップアップのアニメーション
		iTween.ScaleFrom(ContentObj, iTween.Hash("x", 0.75f, "y", 0.75f, "time", 0.5f, "easeType", iTween.EaseType.easeOutBack));

		// ユーザーアイテムを取得（本数のみ）
		GetUserItems();

		// チャプターを終了したと伝える。返り枚数があれば取得。
		PostChoiceAfter();

		if (NovelDataManager.Prologue)
		{
			// A prologue replays for free, so the replay button shows the NoTicket_Spr sprite.
			this.gameObject.transform.Find("Content/OneMoreBtn").GetComponent<Image>().sprite = NoTicket_Spr;
		}

		// NovelDataManager.Chapter_ID must be in the book's chapter list. Otherwise
		// CheckChapterNumber returns an empty string and int.Parse throws.
		ChapterCnt = int.Parse(CheckChapterNumber());
		string title = GameData.UI_Label("adv_chapter_end");
		int MaxChapter = GameData.Choice_Book_json["data"]["book"]["chapters"].Count;
		string discri = string.Empty;

		// On the last chapter, for example chapter 5 of 5, only the home button is shown. Earlier
		// chapters offer the next chapter instead.
		if (MaxChapter != ChapterCnt)
		{
			discri = GameData.UI_Label("adv_chapter_end_description");
			NextChapterBtnObj.SetActive(true);
			HomeBtnObj.SetActive(false);
		}
		else
		{
			discri = GameData.UI_Label("adv_nextchapter_description");
			NextChapterBtnObj.SetActive(false);
			HomeBtnObj.SetActive(true);
		}

		// Every "*" in the label text becomes the chapter number, for example 3.
		title	   = title.Replace("*", ChapterCnt.ToString());
		discri     = discri.Replace("*", ChapterCnt.ToString());

		// テキストをはめ込む
		TitleText.text   = title;
		DiscriText.text  = discri;
	}

	//-------------------------------------------------------------
	// 現在のチャプター番号を取得
	private string CheckChapterNumber()
	{
		string Str = string.Empty;
		int cnt = 0;

		foreach (JSONObject json in GameData.Choice_Book_json["data"]["book"]["chapters"].list)
		{
			// The counter rises before the comparison, so the third entry returns "3".
			cnt++;

			if (json["id"].str == NovelDataManager.Chapter_ID)
			{
				Str = cnt.ToString();
				break;
			}
		}

		return Str;
	}

	//-------------------------------------------------------------
	// チケット取得判定
	private void TicketDecision()
	{
		if (!NovelDataManager.Prologue)
		{
			// Honey_Ticket is the cached count that CallBackUserItemAPI refreshes. Before that
			// reply arrives, it holds whatever value was last stored.
			if (GameData.Honey_Ticket > 0)
			{
				// チケット消費API
				PostHoneyTiket();
			}
			else
			{
				// チケットがなければ、購入へ
				SubShopCtr.BuyItemType = SubShopCtr.ItemType.Honey_Ticket;
				SubShopCtr.Choice_Main_Text = GameData.UI_Label("common_ticket_shortage");

				SubShopCtr.Choice_Stone_Cnt = 1;
				SubShopCtr.Product_ID = "honey_ticket_1";

				GameObject subcanvas = GameObject.Find("SubCanvas");
				var sub = subcanvas.GetComponent<SubCanvasCtr>();
				sub.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.SubShop);
			}
		}
		else
		{
			// プロローグなら消費なしで再生
			NovelDataManager.Line_Cnt = 0;

			GameObject maincanvas = GameObject.Find("MainCanvas");
			var main = maincanvas.GetComponent<MainCanvasCtr>();
			main.CallMainCanvasPrefab(MainCanvasCtr.MainPage.NovelPage, true, false, FadeCanvasCtr.Popup.Loading);
		}
	}

	//-------------------------------------------------------------
	// 本番へボタンが押された時
	public void OnClickOneMoreBtn()
	{
		TicketDecision();	
	}

	//-------------------------------------------------------------
	// ホームに戻るボタンが押された時
	public void OnClickHomeBtn()
	{
		GameObject maincanvas = GameObject.Find("MainCanvas");
		var main = maincanvas.GetComponent<MainCanvasCtr>();
		main.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, true, false, FadeCanvasCtr.Popup.None);
	}

	//-------------------------------------------------------------
	// 次の話へボタンが押された時
	public void OnClickNextChapterBtn()
	{
		// Passes the finished chapter's 1-based number to BookChoiceCtr before opening the book
		// choice popup.
		BookChoiceCtr.SetChapter_Number = ChapterCnt;

		GameObject subcanvas = GameObject.Find("SubCanvas");
		var sub = subcanvas.GetComponent<SubCanvasCtr>();
		sub.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.BookChoice);
	}

	//-------------------------------------------------------------
	// ショップに戻るボタンが押された時
	public void OnClickShopBtn()
	{
		GameObject subcanvas = GameObject.Find("SubCanvas");
		var sub = subcanvas.GetComponent<SubCanvasCtr>();
		sub.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.Shop);	
	}

	//-------------------------------------------------------------
	// チャプター終了APIパラメーター作成
	private void PostChoiceAfter()
	{
		GameObject ApiObj = new GameObject("User_FinishChapter_API");
		var request = ApiObj.AddComponent<ServerRequestCtr>();

		request.ApiCallback += CallBackChoiceAfter;

		WWWForm post = new WWWForm();

		// パラメーターを指定
		post.AddField("line_number", NovelDataManager.Line_Cnt);
		post.AddField("finished", "true");

		string path = "/" + NovelDataManager.Chapter_ID;

		request.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_chapters, post, GameData.Access_Token, path, false);
	}

	// APIパラメーター作成
	public void GetUserItems()
	{
		GameObject ApiObj = new GameObject("Users_API");
		var request = ApiObj.AddComponent<ServerRequestCtr>();

		request.ApiCallback += CallBackUserItemAPI;

		WWWForm get = new WWWForm();
		request.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.users_self_items, get, GameData.Access_Token, string.Empty, false);
	}

	// チケット消費API
	private void PostHoneyTiket()
	{
		GameObject ApiObj = new GameObject("Item_Use_API");
		var request = ApiObj.AddComponent<ServerRequestCtr>();

		request.ApiCallback += CallBackItemUseAPI;

		WWWForm post = new WWWForm();


		// パラメーターを指定
		post.AddField("count", 1);
		request.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_items, post, GameData.Access_Token, "/ticket", false);
	}

	//-------------------------------------------------------------
	// サーバ通信完了後の処理
	// チャプター後処理リクエスト
	private void CallBackChoiceAfter(ServerRequestCtr.Api api, JSONObject json)
	{
		// 値が取れていればストーン取得画面を呼び出す
		if (json != null	&&
		   ((int)json["data"]["get_stone_count"].n != 0))
		{
			// Stores the reward for the popup and opens the stone popup variant meant for this
			// screen.
			StoneGetCtr.Get_Honey_Stone_Cnt = (int)json["data"]["get_stone_count"].n;

			GameObject subcanvas = GameObject.Find("SubCanvas");
			var sub = subcanvas.GetComponent<SubCanvasCtr>();
			sub.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.FinishChapterStoneGet);
		}
	}

	// ユーザーアイテム所持数
	private void CallBackUserItemAPI(ServerRequestCtr.Api api, JSONObject json)
	{
		if (json != null)
		{			
			// Refreshes both cached counts, which TicketDecision reads when the replay button is
			// pressed.
			GameData.Honey_Stone = (int)json["data"]["user"]["honey_stone"]["total_count"].n;			
			GameData.Honey_Ticket = (int)json["data"]["user"]["ticket"]["total_count"].n;

			TicketText.text = GameData.Honey_Ticket.ToString();
		}
	}

	// チケット消費後
	private void CallBackItemUseAPI(ServerRequestCtr.Api api, JSONObject json)
	{
		if (json != null)
		{
			NovelDataManager.Line_Cnt = 0;

			GameObject maincanvas = GameObject.Find("MainCanvas");
			var main = maincanvas.GetComponent<MainCanvasCtr>();
			main.CallMainCanvasPrefab(MainCanvasCtr.MainPage.NovelPage, true, false, FadeCanvasCtr.Popup.Loading);			
		}
	}
}
