/*
 * Lets the player pick a book after a chapter ends. On start it reports the finished chapter to
 * the server and asks for the title's primary books. The reply goes to ResourceCheck, which
 * downloads any cover image that is not yet in persistent storage. When every cover is on disk,
 * CreateContent clones one card and one page mark per book from the templates and sets up the
 * flick view. Picking a card stores its book id and opens the book choice popup. An empty book
 * list, or declining, returns the player to my page. FilePath is shared state and is rewritten
 * before each file check and each TextureLoad.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class CharaCterChoiceCtr : MonoBehaviour
{
	public GameObject TempleteObj;
	public GameObject MarkTempleteObj;
	public Transform MarkTrs;
	public Transform CharaTrs;

	/// <summary>
	/// Read from the chosen book in Awake and used to build the primaries request path.
	/// </summary>
	private string Title_ID;
	private JSONObject Primarie_json;
	private string FilePath;
	private int DL_Resource_Cnt;
	private int DL_Finish_Cnt;

	private void Awake()
	{
		FilePath = Application.persistentDataPath + "/resource/texture/characterchoice/";
		Title_ID = GameData.Choice_Book_json["data"]["book"]["title"]["id"].str;
		DL_Resource_Cnt = 0;
		DL_Finish_Cnt = 0;
	}

	private void Start()
	{
		PostChoiceAfter();
		GetPrimariesAPI();
	}

	//-------------------------------------------------------------
	// リソースチェック(リソースが無ければダウンロード)
	private void ResourceCheck()
	{
		// A count of zero means there are no books to offer, so the screen sends the player back
		// to my page.
		if (Primarie_json.Count != 0)
		{
			foreach (JSONObject item in Primarie_json.list)
			{
				FilePath = Application.persistentDataPath + "/resource/texture/characterchoice/" + item["cover_id"].str;
				
				if (!File.Exists(FilePath))
				{
					// Each missing cover raises DL_Resource_Cnt, and Finish_DL builds the content
					// once the same number of downloads have reported back. For example, 3 missing
					// covers need 3 callbacks.
					DL_Resource_Cnt++;					
					Resource_DL(item["cover_url"].str, item["cover_id"].str);
				}
			}

			// If no cover was missing, no download callback will arrive, so the content is built
			// here right away.
			if (DL_Resource_Cnt == 0)
			{
				CreateContent();
			}
		}
		else
		{
			OnClickDontChoiceBtn();
		}
	}

	//-------------------------------------------------------------
	// コンテンツ作成
	private void CreateContent()
	{
		if (Primarie_json.Count != 0)
		{
			// Numbers the page marks from 0 and ends up equal to the number of cards.
			int content_cnt = 0;

			foreach (JSONObject json in Primarie_json.list)
			{
				// テンプレートの複製
				var prefab = Instantiate(TempleteObj);

				// 親オブジェクトを指定
				prefab.transform.SetParent(CharaTrs, false);

				// オブジェクト名変更
				prefab.name = json["id"].str;

				// 各テキスト
				prefab.transform.Find("CharaName/NameText").GetComponent<Text>().text = GameData.UnEscape(json["character_name"].str);
				// FilePath is set for each item because TextureLoad reads this field rather than
				// taking a parameter.
				FilePath = Application.persistentDataPath + "/resource/texture/characterchoice/" + json["cover_id"].str;
				prefab.transform.Find("CharaThum/Thum").GetComponent<RawImage>().texture = TextureLoad();
				prefab.transform.Find("CharaThum/DiscriText").GetComponent<Text>().text = json["character_description"].str;

				// アクティブを有効にし、生成
				prefab.SetActive(true);

				// 印テンプレートの複製
				var mark_prefab = Instantiate(MarkTempleteObj);

				// 親オブジェクトを指定
				mark_prefab.transform.SetParent(MarkTrs, false);

				// オブジェクト名変更
				mark_prefab.name = content_cnt.ToString();

				content_cnt++;				
			}
			
			CharaTrs.GetComponent<FlickViewChangeCtr>().Flick_content = FlickViewChangeCtr.FlickContent.Fnish_Chapter;
			// Holds the last index, not the count: 4 cards give 4 - 1 = 3. The view then starts at
			// card 0.
			CharaTrs.GetComponent<FlickViewChangeCtr>().ContentMaxNumber = (content_cnt - 1);
			CharaTrs.GetComponent<FlickViewChangeCtr>().ContentNowNumber = 0;
			CharaTrs.GetComponent<FlickViewChangeCtr>().SetDefaultPosition();

			// The templates are destroyed after cloning, so the cards can be built only once per
			// screen.
			Destroy(TempleteObj);
			Destroy(MarkTempleteObj);
		}
		else
		{
			OnClickDontChoiceBtn();
		}
	}

	//-------------------------------------------------------------
	// アイコンテクスチャ生成
	private Texture2D TextureLoad()
	{
		// サイズの違い画像を指定した時の処理
		Texture2D texture = new Texture2D(474, 704);

		// Reads the whole cover file into memory. LoadImage resizes the texture to the decoded
		// image, so the 474x704 start size is replaced once the data decodes.
		FileStream fs = new FileStream(FilePath, FileMode.Open,	FileAccess.Read);

		BinaryReader bin = new BinaryReader(fs);
		byte[] data = bin.ReadBytes((int)bin.BaseStream.Length);
		bin.Close();

		fs.Dispose();
		fs = null;

		if (data != null)
		{
			texture.LoadImage(data);
		}

		return texture;
	}

	//-------------------------------------------------------------
	// 選らべるボタンが押された時
	public void OnClickChoiceBtn(GameObject Obj)
	{
		// The card's object name is the book id set in CreateContent. A false Prologue_flg asks
		// for the full book rather than a prologue.
		BookChoiceCtr.Book_id = Obj.name;
		BookChoiceCtr.Prologue_flg = false;

		GameObject subcanvas = GameObject.Find("SubCanvas");
		var sub = subcanvas.GetComponent<SubCanvasCtr>();
		sub.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.BookChoice);

		Destroy(this.gameObject);
	}

	//-------------------------------------------------------------
	// やっぱり良いボタンが押された時
	public void OnClickDontChoiceBtn()
	{
		GameObject maincanvas = GameObject.Find("MainCanvas");
		var main = maincanvas.GetComponent<MainCanvasCtr>();
		main.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, true, false, FadeCanvasCtr.Popup.None);

		Destroy(this.gameObject);
	}

	//-------------------------------------------------------------
	// チャプター終了APIパラメーター作成
	private void PostChoiceAfter()
	{
		GameObject ApiObj = new GameObject("User_FinishChapter_API");
		var request = ApiObj.AddComponent<ServerRequestCtr>();

		// Any stone reward in the reply is shown through CallBackChoiceAfter.
		request.ApiCallback += CallBackChoiceAfter;

		WWWForm post = new WWWForm();

		// パラメーターを指定
		post.AddField("line_number", NovelDataManager.Line_Cnt);
		post.AddField("finished", "true");

		string path = "/" + NovelDataManager.Chapter_ID;

		request.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_chapters, post, GameData.Access_Token, path, true);
	}

	//-------------------------------------------------------------
	// Primaries APIパラメーター作成
	private void GetPrimariesAPI()
	{
		GameObject Obj = new GameObject("Charactes_API");
		var request = Obj.AddComponent<ServerRequestCtr>();

		request.ApiCallback += CallBackPrimariesAPI;

		WWWForm get = new WWWForm();
		// Builds a path such as "/<title id>/books/primaries" under the titles API.
		string path = "/" + Title_ID + "/books/primaries";

		request.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.titles, get, GameData.Access_Token, path, true);
	}

	//-------------------------------------------------------------
	// リソースダウンロード
	private void Resource_DL(string url, string id)
	{
		GameObject Obj = new GameObject();
		var Texture_DL = Obj.AddComponent<TextureRequestCtr>();

		Texture_DL.TextureDL_Callback += Finish_DL;

		Texture_DL.SetTextureRequest(TextureRequestCtr.TextureType.CharacterChoice, url, id, false);
	}

	//-------------------------------------------------------------
	// サーバ通信完了後の処理
	// チャプター後処理リクエスト
	private void CallBackChoiceAfter(ServerRequestCtr.Api api, JSONObject json)
	{
		// 値が取れていればストーン取得画面を呼び出す
		if (json != null && ((int)json["data"]["get_stone_count"].n != 0))
		{
			// A zero count or a null reply shows no reward popup. Otherwise the amount is stored
			// statically for the StoneGet popup to read.
			StoneGetCtr.Get_Honey_Stone_Cnt = (int)json["data"]["get_stone_count"].n;
			
			GameObject subcanvas = GameObject.Find("SubCanvas");
			var sub = subcanvas.GetComponent<SubCanvasCtr>();
			sub.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.StoneGet);
		}

	}

	// プライマリーリクエスト
	private void CallBackPrimariesAPI(ServerRequestCtr.Api api, JSONObject json)
	{
		// 値が取れていたら処理
		if (json != null)
		{
			// Only a non-null reply moves on to the cover check. If the reply is null, nothing
			// further happens on this screen.
			Primarie_json = json["data"];
			ResourceCheck();
		}		
	}

	//-------------------------------------------------------------
	// リソースダウンロード完了後の処理
	private void Finish_DL(TextureRequestCtr.TextureType type, string path)
	{
		// Each finished download counts once, and the content is built when the count reaches
		// DL_Resource_Cnt.
		DL_Finish_Cnt++;

		if (DL_Finish_Cnt == DL_Resource_Cnt)
		{
			CreateContent();
		}		
	}
}
