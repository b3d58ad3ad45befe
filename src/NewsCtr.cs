/*
 * Fills a news list from the server and opens a detail panel for a chosen post. Each request gets
 * its own new GameObject carrying a ServerRequestCtr, and its callback is hooked before the
 * request is set. Start requests the list, and the list callback clones the template row once per
 * post, naming each row with the post id. Clicking a row reads that id back from the row's name to
 * post a read confirmation and to fetch the detail. The detail callback shows the back button and
 * slides the panel in; the back button clears the web view and plays the reverse animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsCtr : MonoBehaviour {

	/// <summary>
	/// 配信お知らせtext.
	/// </summary>
	public GameObject TempleteObj;

	/// <summary>
	/// お知らせ項目.
	/// </summary>
	public Transform ContentTrns;

	/// <summary>
	/// 戻るbutton.
	/// </summary>
	public GameObject BackBtnObj;

	/// <summary>
	/// 配信お知らせ詳細.
	/// </summary>
	public GameObject MoreNewsObj;

	/// <summary>
	/// webview制御.
	/// </summary>
	public WebViewCtr Web_View_Ctr;

	private void Awake () {
		// Hidden at load, so it only shows once a detail response has arrived.
		if(BackBtnObj.activeSelf){
			BackBtnObj.SetActive (false);
		}
	}

	private void Start () {
		NewsContentGet ();
	}

	/// <summary>
	/// お知らせページを閉じる処理.
	/// </summary>
	public void OnClickCloseBtn () {
		GameObject.Find ("MainCanvas").GetComponent<MainCanvasCtr> ().CallMainCanvasPrefab (MainCanvasCtr.MainPage.MyPage, false, false, FadeCanvasCtr.Popup.None);
	}

	/// <summary>
	/// 配信お知らせ詳細を開く処理.
	/// </summary>
	/// <param name="Obj">Object.</param>
	public void OnClickMoreBtn (GameObject Obj) {
		string title_text = Obj.transform.Find ("TitleText").GetComponent<Text> ().text;
		// The clicked row's title is copied into the detail header before either request is sent.
		MoreNewsObj.transform.Find ("TitleBox/TitleText").GetComponent<Text> ().text = title_text;
		// Obj.name is the post id that CallBackNewsAPI gave the row when building it.
		PostNewsRead (Obj.name);
		NewsMoreContentGet (Obj.name);

	}

	/// <summary>
	/// 配信お知らせ詳細を戻る処理.
	/// </summary>
	public void OnClickBackkBtn () {
		Web_View_Ctr.ClearWebView ();
		MoreNewsObj.GetComponent<Animation> ().Play ("More_News_Back");
	}

	/// <summary>
	/// お知らせリクエスト.
	/// </summary>
	private void NewsContentGet () {
		GameObject News_Ins = new GameObject ("News_API");
		ServerRequestCtr News_Ctr = News_Ins.AddComponent<ServerRequestCtr> ();
		News_Ctr.ApiCallback += CallBackNewsAPI;
		WWWForm Param = new WWWForm ();
		News_Ctr.SetServerRequest (ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.posts, Param, GameData.Access_Token, string.Empty, true);
	}

	/// <summary>
	/// お知らせ詳細リクエスト.
	/// </summary>
	/// <param name="news_id">News identifier.</param>
	private void NewsMoreContentGet (string news_id) {
		GameObject News_Ins = new GameObject("News_More_API");
		ServerRequestCtr News_Ctr = News_Ins.AddComponent<ServerRequestCtr>();
		News_Ctr.ApiCallback += CallBackNewsMoreAPI;
		WWWForm Param = new WWWForm();
		// For post id "12", the extra path argument is "/12/html".
		News_Ctr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.posts, Param, GameData.Access_Token, "/" + news_id + "/html", true);
	}

	/// <summary>
	/// お知らせconfirmリクエス.
	/// </summary>
	/// <param name="news_id">News identifier.</param>
	private void PostNewsRead (string news_id) {
		GameObject News_Ins = new GameObject ("News_Read_API");
		ServerRequestCtr News_Ctr = News_Ins.AddComponent<ServerRequestCtr> ();
		WWWForm Param = new WWWForm ();
		// No callback is hooked here, so the read confirmation's response is not acted on, and the
		// row's new mark stays as it was.
		News_Ctr.SetServerRequest (ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_posts, Param, GameData.Access_Token, "/" + news_id, true);
	}

	/// <summary>
	/// お知らせcallback処理.
	/// </summary>
	/// <param name="api">Api.</param>
	/// <param name="json">Json.</param>
	private void CallBackNewsAPI (ServerRequestCtr.Api api, JSONObject json) {
		
		if (null != json) {
			
			if (json ["data"] ["posts"].Count != 0) {

				foreach (JSONObject pick in json["data"]["posts"].list) {

					GameObject News = Instantiate (TempleteObj);
					News.transform.SetParent (ContentTrns, false);
					News.name = pick ["id"].str;
					News.transform.Find ("TitleText").GetComponent<Text> ().text = pick ["name"].str;

					// The day text is everything before the first '~': for "A~B" it shows "A", so
					// available_on_time must contain a '~'.
					int title_index = pick ["available_on_time"].str.IndexOf('~');
					News.transform.Find ("DayText").GetComponent<Text> ().text = pick ["available_on_time"].str.Substring(0,title_index);

					// The new mark shows only for posts whose read flag is false.
					News.transform.Find ("NewMarkImg").gameObject.SetActive(!pick["read"].b);

					News.SetActive (true);

				}
				// The template is destroyed once the rows are cloned, and also on the no-posts
				// path below.
				Destroy (TempleteObj);

			} else {
				Destroy (TempleteObj);
			}

		}
	}

	/// <summary>
	/// お知らせ詳細callback.
	/// </summary>
	/// <param name="api">Api.</param>
	/// <param name="json">Json.</param>
	private void CallBackNewsMoreAPI (ServerRequestCtr.Api api, JSONObject json) {
		// A null response leaves the detail panel closed and the back button hidden.
		if (null != json) {
			Web_View_Ctr.SetNews (string.Empty);
			BackBtnObj.SetActive (true);
			MoreNewsObj.GetComponent<Animation> ().Play ("More_News_Go");
		}
	}

}
