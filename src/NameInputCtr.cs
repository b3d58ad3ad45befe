/*
 * Runs a popup for entering the hero's first and last name. Awake shows the names saved in the
 * chosen book's title setting, falling back to the title defaults when a saved name is empty, and
 * copies them into LastName and FristName. The input handlers replace those values with typed
 * text, or restore the shown name when a field is cleared. OK validates the names and posts them
 * to the server. CallBackTitle writes them into the cached book JSON and, when the popup sits over
 * the novel page with no book choice popup, hands them to the novel and moves it on.
 */
using UnityEngine;
using UnityEngine.UI;

public class NameInputCtr : MonoBehaviour
{
	public GameObject	CloseBtnObj;
	public Text		First_Name_Text;
	public Text		Last_Name_Text;

	private SubCanvasCtr Sub_Canvas_Ctr;
	private MessageCanvasCtr Message_Canvas_Ctr;
	private string LastName = string.Empty;
	private string FristName = string.Empty;

	void Awake()
	{
		Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
		Message_Canvas_Ctr = GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>();

		// テキストがなければデフォルトを利用する
		if (GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["first_name"].str == string.Empty)
		{
			First_Name_Text.text = GameData.Choice_Book_json["data"]["book"]["title"]["default_first_name"].str;
		}
		else
		{
			First_Name_Text.text = GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["first_name"].str;
		}

		if (GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["last_name"].str == string.Empty)
		{
			Last_Name_Text.text = GameData.Choice_Book_json["data"]["book"]["title"]["default_last_name"].str;
		}
		else
		{
			Last_Name_Text.text = GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["last_name"].str;
		}

		FristName = First_Name_Text.text;
		LastName = Last_Name_Text.text;
	}

	private void Start()
	{
		// もしノベルページから来ていたら
		if (GameObject.Find("MainCanvas/NovelPage") && !GameObject.Find("SubCanvas/BookChoice"))
		{
			CloseBtnObj.SetActive(false);
		}

		Animation();
	}

	//-----------------------------------------------
	// ポップアップ出現時のアニメーション
	private void Animation()
	{
		iTween.ScaleFrom(this.gameObject, iTween.Hash("x", 0.75f, "y", 0.75f, "time", 0.5f, "easeType", iTween.EaseType.easeOutBack));
	}

	//-------------------------------------------------------------
	// OKボタンが押された時
	public void OnClickOkBtn()
	{		
		// もしスペースが入っていたらリクエストを送信せず、メッセージを出す。
		bool Ng = false;

		// A name is rejected if either part is empty or contains an ASCII space or a full-width
		// space. For example, "a b" fails and the error popup is shown.
		if (LastName != string.Empty && FristName != string.Empty)
		{
			if (!LastName.Contains(" ") && !FristName.Contains(" "))
			{
				if (!LastName.Contains("　") && !FristName.Contains("　"))
				{
					PostNameChamnge();
				}
				else
				{
					Ng = true;
				}
			}
			else
			{
				Ng = true;
			}
		}
		else
		{
			Ng = true;
		}

		if (Ng)
		{
			Message_Canvas_Ctr.ActivePopup(MessageCanvasCtr.MessageType.Normal, 
										   GameData.UI_Label("common_check"),
										   GameData.UI_Label("common_name_error"),
										   GameData.UI_Label("common_user_name_ok_btn"),
										   string.Empty);
		}		
	}

	//-------------------------------------------------------------
	// CLOSEボタンが押された時
	public void OnClickCloseBtn()
	{
		Destroy(this.gameObject);
	}

	//-------------------------------------------------------------
	// 姓のフィールドに入力した時
	public void InputLastName(Text last)
	{
		// A cleared field falls back to the shown Last_Name_Text, which is the saved or default
		// name set in Awake.
		if (last.text != string.Empty)
		{
			LastName = last.text;
			last.text = LastName;
		}
		else
		{
			LastName = Last_Name_Text.text;
		}
	}

	//-------------------------------------------------------------
	// 名のフィールドに入力した時
	public void InputFristName(Text frist)
	{
		// Works like InputLastName: a cleared field falls back to the shown First_Name_Text.
		if (frist.text != string.Empty)
		{
			FristName = frist.text;
			frist.text = FristName;
		}
		else
		{
			FristName = First_Name_Text.text;
		}
	}

	//-------------------------------------------------------------
	// 名前チェンジAPIパラメーター作成
	public void PostNameChamnge()
	{
		GameObject Obj = new GameObject("User_Self_titles");

		var request = Obj.AddComponent<ServerRequestCtr>();

		request.ApiCallback += CallBackTitle;

		WWWForm post = new WWWForm();

		// パラメーターを指定
		post.AddField("last_name", LastName);
		post.AddField("first_name", FristName);

		// Builds a path of "/" plus the chosen book's title id under users_self_titles.
		string path = "/" + GameData.Choice_Book_json["data"]["book"]["title"]["id"].str;

		request.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_titles, post, GameData.Access_Token, path, true);
	}

	//-------------------------------------------------------------
	// サーバ通信完了後の処理
	// プレイヤーの名前変更リクエスト
	private void CallBackTitle(ServerRequestCtr.Api api, JSONObject json)
	{
		if (json != null)
		{
			// The book keeps the new names, so the chapter started next and a later name input use them.
			GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["last_name"].str = LastName;
			GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["first_name"].str = FristName;

			// Passes the new name to the running novel and moves it on past the line that asked
			// for it. Opened from a book page, the names are only saved.
			if (GameObject.Find("MainCanvas/NovelPage") && !GameObject.Find("SubCanvas/BookChoice"))
			{
				var novelmanager = GameObject.Find("MainCanvas/NovelPage").GetComponent<NovelDataManager>();
				novelmanager.User_LastName = LastName;
				novelmanager.User_FirstName = FristName;
				novelmanager.OnClickNextActionArea();
			}

			// The confirmation popup is shown whether the popup was opened from the novel or from
			// a book page.
			Message_Canvas_Ctr.ActivePopup(MessageCanvasCtr.MessageType.Normal,
											GameData.UI_Label("book_change_hero_name"),
											GameData.UI_Label("common_server_push"),
											GameData.UI_Label("common_user_name_ok_btn"),
											string.Empty);

			// Unity treats a destroyed object as false. This skips the Destroy if the popup was
			// already closed before the reply arrived.
			if (this)
			{
				Destroy(this.gameObject);
			}
		}
	}
}
