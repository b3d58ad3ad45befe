/*
 * Lists the user's presents and lets them claim one or all of them. Start caches four canvas
 * controllers in static fields, turns on the connecting indicator and requests the list. The list
 * callback clears old rows, then either clones the template once per present or shows the empty
 * text, and finally hides the indicator and fades the page in. A single claim and a claim-all post
 * to the same endpoint, with and without the present id as a path suffix. Both share one callback,
 * which shows a popup and requests the list again so the rows are rebuilt.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PresentPageCtr : MonoBehaviour {

	/// <summary>
	/// プレゼントテンプレートprefub.
	/// </summary>
	public GameObject PresentTempleObj;

	/// <summary>
	/// 存在しない時表示text.
	/// </summary>
	public GameObject NoneTextObj;

	/// <summary>
	/// contentの親にする時に使う.
	/// </summary>
	public Transform ContentTrans;

	/// <summary>
	/// すべてもらうボタン.
	/// </summary>
	public Button AllGetBtn;

	/// <summary>
	/// 動画.
	/// </summary>
	public Sprite Movie_Thum_Spr;

	/// <summary>
	/// ハニーストーン.
	/// </summary>
	public Sprite Stone_Thum_Spr;

	/// <summary>
	/// チケット.
	/// </summary>
	public Sprite Ticket_Thum_Spr;

	/// <summary>
	/// Static, so every instance shares them; Start looks each one up by canvas name only while it
	/// is null, which in Unity also holds once the cached object has been destroyed.
	/// </summary>
	static MainCanvasCtr Main_Canvas_Ctr;
	static FadeCanvasCtr Fade_Canvas_Ctr;
	static MessageCanvasCtr Message_Canvas_Ctr;
	static ConnectingCanvasCtr Conect_Ctr;

	private void Start () {
		if(Main_Canvas_Ctr == null){
			Main_Canvas_Ctr = GameObject.Find ("MainCanvas").GetComponent<MainCanvasCtr> ();
		}
		if(Fade_Canvas_Ctr == null){
			Fade_Canvas_Ctr = GameObject.Find ("FadeCanvas").GetComponent<FadeCanvasCtr> ();
		}
		if(Message_Canvas_Ctr == null){
			Message_Canvas_Ctr = GameObject.Find ("MessageCanvas").GetComponent<MessageCanvasCtr> ();
		}
		if(Conect_Ctr == null){
			Conect_Ctr = GameObject.Find ("ConnectingCanvas").GetComponent<ConnectingCanvasCtr> ();
		}
		// Stays on until CallBackPresentListAPI turns it off.
		Conect_Ctr.ActiveCreateing (true);
		GetPresent ();
	}

	/// <summary>
	/// プレゼントの生成.
	/// </summary>
	/// <param name="json">Json.</param>
	private void CreatePresent(JSONObject json){
		foreach (JSONObject pick in json["data"]["presents"].list) {
			GameObject Present = Instantiate (PresentTempleObj);
			Present.transform.SetParent (ContentTrans, false);
			// The row's name carries the present id that OnClickGetBtn sends back.
			Present.name = pick ["id"].str;
			Present.transform.Find ("TextBox/TitleText").GetComponent<Text> ().text = GameData.UnEscape(pick ["name"].str);
			Present.transform.Find ("TextBox/DescriText").GetComponent<Text> ().text = GameData.UnEscape(pick ["description"].str);
			// Both times arrive as numeric strings and go through double.Parse, which throws on a
			// non-numeric string.
			DateTime now = GameData.UnixTimeToDateTime (double.Parse(pick ["time_now"].str));
			DateTime available = GameData.UnixTimeToDateTime (double.Parse(pick ["available_till"].str));
			int dayLeft = DaysleftSum (now, available);
			// Japanese and French get their own wording; any other language code falls back to
			// English.
			switch (GameData.User_Lang) {
			case "ja":
				Present.transform.Find ("LimitText").GetComponent<Text> ().text = string.Format ("あと{0}日", dayLeft);
				break;
			case "fr":
				Present.transform.Find ("LimitText").GetComponent<Text> ().text = string.Format ("{0} jours restants", dayLeft);
				break;
			default:
				Present.transform.Find ("LimitText").GetComponent<Text> ().text = string.Format ("{0} days left", dayLeft);
				break;
			}
			// Only honey_stone and ticket swap the thumbnail; any other type keeps the template's
			// sprite.
			switch (pick ["present_type"].str) {
			case "honey_stone":
				Present.transform.Find ("ItemThum").GetComponent<Image> ().sprite = Stone_Thum_Spr;
				break;
			case "ticket":
				Present.transform.Find ("ItemThum").GetComponent<Image> ().sprite = Ticket_Thum_Spr;
				break;
			default:
				break;
			}
			Present.SetActive (true);
		}
	}

	/// <summary>
	/// 受け取り期限の計算.
	/// </summary>
	/// <returns>The leftsum.</returns>
	/// <param name="now">Now.</param>
	/// <param name="available">Available.</param>
	private int DaysleftSum(DateTime now, DateTime available){
		TimeSpan resultTime = available - now;
		// The cast truncates toward zero: 2.9 days gives 2, and anything from just under one day
		// ahead to just under one day past expiry (for example -0.9) gives 0.
		int days = (int)resultTime.TotalDays;
		return days;
	}

	/// <summary>
	/// 閉じるbtn.
	/// </summary>
	public void OnClickCloseBtn () {
		// Reload is cleared before MyPage is shown, and the Loading popup is passed for the
		// transition.
		MyPageManager.Reload = false;
		Main_Canvas_Ctr.CallMainCanvasPrefab (MainCanvasCtr.MainPage.MyPage, false, false, FadeCanvasCtr.Popup.Loading);
	}

	/// <summary>
	/// プレゼント受け取りbtn.
	/// </summary>
	/// <param name="Obj">Object.</param>
	public void OnClickGetBtn (GameObject Obj) {
		PostPresent (Obj.name);
	}

	/// <summary>
	/// 全部受け取り.
	/// </summary>
	public void OnClickAllGetBtn () {
		PostPresentAll ();
	}

	/// <summary>
	/// プレゼント受け取り.
	/// </summary>
	private void GetPresent () {
		GameObject GetPresent_Ins = new GameObject ("Get_Present_List");
		ServerRequestCtr GetPresent_Ctr = GetPresent_Ins.AddComponent<ServerRequestCtr> ();
		GetPresent_Ctr.ApiCallback += CallBackPresentListAPI;
		WWWForm Param = new WWWForm ();
		GetPresent_Ctr.SetServerRequest (ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.users_self_presents, Param, GameData.Access_Token, string.Empty, true);
	}

	/// <summary>
	/// prefubbtnが押された時使うプレゼント受け取り.
	/// </summary>
	/// <param name="present_id">Present identifier.</param>
	private void PostPresent(string present_id){
		GameObject GetPresent_Ins = new GameObject ("Get_Present_Use");
		ServerRequestCtr GetPresent_Ctr = GetPresent_Ins.AddComponent<ServerRequestCtr> ();
		GetPresent_Ctr.ApiCallback += CallBackPresentUseCheck;
		WWWForm Param = new WWWForm ();
		// For present id "7" the suffix is "/7"; PostPresentAll sends the same request with an
		// empty suffix.
		GetPresent_Ctr.SetServerRequest (ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_presents, Param, GameData.Access_Token, "/" + present_id, true);
	}

	/// <summary>
	/// 一括プレゼント受け取り.
	/// </summary>
	private void PostPresentAll(){
		GameObject GetPresent_Ins = new GameObject ("Get_Present_All_Use");
		ServerRequestCtr GetPresent_Ctr = GetPresent_Ins.AddComponent<ServerRequestCtr> ();
		GetPresent_Ctr.ApiCallback += CallBackPresentUseCheck;
		WWWForm Param = new WWWForm ();
		GetPresent_Ctr.SetServerRequest (ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_presents, Param, GameData.Access_Token, string.Empty, true);
	}

	/// <summary>
	/// callback処理.
	/// </summary>
	/// <param name="api">Api.</param>
	/// <param name="json">Json.</param>
	private void CallBackPresentListAPI(ServerRequestCtr.Api api, JSONObject json){
		if (null != json) {
			// Old rows under ContentTrans are removed first, so the refresh after a claim does not
			// duplicate them; Destroy only takes effect at the end of the frame.
			foreach (Transform pick in ContentTrans) {
				Destroy (pick.gameObject);
			}
			if (json ["data"] ["presents"].Count != 0) {
				NoneTextObj.SetActive (false);
				CreatePresent (json);
			} else {
				NoneTextObj.SetActive (true);
				// Disabling the Button component stops it reacting to clicks while the list is
				// empty.
				AllGetBtn.enabled = false;
				// The template is destroyed only on this empty path.
				Destroy (PresentTempleObj);
			}
		}
		// Runs even when json is null, so a failed request still hides the indicator and fades the
		// page in.
		Conect_Ctr.ActiveCreateing (false);
		Fade_Canvas_Ctr.StartFadeIn ();
	}

	/// <summary>
	/// プレゼント受け取りcallback.
	/// </summary>
	/// <param name="api">Api.</param>
	/// <param name="json">Json.</param>
	private void CallBackPresentUseCheck(ServerRequestCtr.Api api, JSONObject json){
		// The popup appears whatever the response was, and the list is then fetched again without
		// turning the connecting indicator back on.
		Message_Canvas_Ctr.ActivePopup (MessageCanvasCtr.MessageType.Normal, GameData.UI_Label ("present_page_title"), GameData.UI_Label ("present_accepted"), GameData.UI_Label ("common_user_name_ok_btn"), string.Empty);
		GetPresent ();
	}

}
