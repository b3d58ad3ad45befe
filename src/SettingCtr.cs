/*
 * Runs the settings page: the user id with a copy button, the app version and OS, sound and
 * vibration toggles, a privacy link and a language picker. GameData keeps the toggle preferences
 * as strings, which Start turns into two private bools. ChangeToggle updates those bools, and only
 * OnClickHomeBtn writes them back and saves. The language picker slides in as a sub-panel with a
 * back button. Picking a new language saves it, redraws the picker's highlight and posts the
 * locale to the server; once the server answers, the page fetches the UI words and calls SetText
 * on every LabelLanguageCtr below it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingCtr : MonoBehaviour {

	/// <summary>
	/// ユーザーID管理text.
	/// </summary>
	public Text UserID_Text;

	/// <summary>
	/// アプリバーションtext.
	/// </summary>
	public Text AppVer_Text;

	/// <summary>
	/// OStext.
	/// </summary>
	public Text AppOs_Text;
		
	/// <summary>
	/// サウンドのupdoenの状態.
	/// </summary>
	public Toggle SoundMute_Toggle;

	/// <summary>
	/// バイブレーションupdoenの状態.
	/// </summary>
	public Toggle Vibration_Toggle;

	/// <summary>
	/// 戻るボタン表示.
	/// </summary>
	public GameObject BackBtnObj;

	/// <summary>
	/// 上部テキスト.
	/// </summary>
	public Text Title_Text;

	/// <summary>
	/// 言語変更popup.
	/// </summary>
	public GameObject LanguageChangePopup;

	/// <summary>
	/// Found by object name in Awake, so they are set before Start or any click handler uses them.
	/// </summary>
	MainCanvasCtr Main_Canvas_Ctr;
	FadeCanvasCtr Fade_Canvas_Ctr;
	MessageCanvasCtr Message_Canvas_Ctr;
	/// <summary>
	/// Unsaved toggle state, written to GameData only by OnClickHomeBtn.
	/// </summary>
	private bool Sound_Mute;
	private bool Vibration;

	private void Awake () {
		Main_Canvas_Ctr = GameObject.Find ("MainCanvas").GetComponent<MainCanvasCtr> ();
		Fade_Canvas_Ctr = GameObject.Find ("FadeCanvas").GetComponent<FadeCanvasCtr> ();
		Message_Canvas_Ctr = GameObject.Find ("MessageCanvas").GetComponent<MessageCanvasCtr> ();
	}

	private void Start () {
		UserID_Text.text = GameData.User_ID;

		// Only the exact string "True", which bool.ToString writes in OnClickHomeBtn, turns the
		// setting on; "False", "true" or null all give false.
		switch (GameData.Sound_Mute) {
		case "True":
			this.Sound_Mute = true;
			SoundMute_Toggle.isOn = this.Sound_Mute;
			break;
		default:
			this.Sound_Mute = false;
			SoundMute_Toggle.isOn = this.Sound_Mute;
			break;
		}
		switch (GameData.Vibration) {
		case "True":
			this.Vibration = true;
			Vibration_Toggle.isOn = Vibration;
			break;
		default:
			this.Vibration = false;
			Vibration_Toggle.isOn = this.Vibration;
			break;
		}
			
		// Version and OS come from the running build and device, not from GameData.
		AppVer_Text.text = Application.version;
		AppOs_Text.text = SystemInfo.operatingSystem;

		//言語切り替えが開いている時に非アクティブに
		if(LanguageChangePopup.activeSelf){
			// Start hides the picker and the back button so the page always opens on its main
			// view.
			LanguageChangePopup.SetActive (false);
		}
		//戻るボタンを非アクティブに
		if(BackBtnObj.activeSelf){
			BackBtnObj.SetActive (false);
		}
		// Sets the picker's highlight to the language already stored, before the page fades in.
		LanguageChange_Initialization ();
		
		Fade_Canvas_Ctr.StartFadeIn ();
	}


	/// <summary>
	/// コピーbtn.
	/// </summary>
	public void OnClickCopyBtn () {
		// The id goes to the clipboard before the confirmation popup is shown.
		UniClipboard.SetText (GameData.User_ID);
		Message_Canvas_Ctr.ActivePopup (MessageCanvasCtr.MessageType.Normal, GameData.UI_Label ("common_check"), GameData.UI_Label ("common_userid_copy"), GameData.UI_Label ("common_user_name_ok_btn"), string.Empty);
	}

	/// <summary>
	/// ホームに帰るbtn.
	/// </summary>
	public void OnClickHomeBtn () {
		//値の保存
		GameData.Sound_Mute = this.Sound_Mute.ToString ();
		// bool.ToString yields "True" or "False", matching the check in Start.
		GameData.Vibration = this.Vibration.ToString ();
		// SavePrefs runs after both values are assigned, so one save covers both.
		GameData.SavePrefs ();

		MyPageManager.Reload = false;
		Main_Canvas_Ctr.CallMainCanvasPrefab (MainCanvasCtr.MainPage.MyPage, false, false, FadeCanvasCtr.Popup.None);
	}

	/// <summary>
	/// 戻るbtn.
	/// </summary>
	public void OnClickBackBtn () {
		BackBtnObj.SetActive(false);
		//最初の言語をセット
		Title_Text.text = GameData.UI_Label ("setting_page_title");
		// Plays the reverse of the animation started in OnClickLanguageChangeBtn; the popup itself
		// stays active.
		gameObject.transform.Find ("More").GetComponent<Animation> ().Play ("More_Help_Back");
	}

	/// <summary>
	/// 保存するupdown状態を制御.
	/// </summary>
	/// <param name="Obj">Object.</param>
	public void ChangeToggle (GameObject Obj) {
		// The sender's name picks which field to update, and the value is read from that field's
		// own Toggle; any other name is ignored.
		switch (Obj.name) {
		case "Sound":
			this.Sound_Mute = SoundMute_Toggle.isOn;
			break;
		case "Vibration":
			this.Vibration = Vibration_Toggle.isOn;
			break;
		default:
			break;
		}
	}


	/// <summary>
	/// プライバシーポリシーbtn.
	/// </summary>
	public void OnClickPPBtn () {
		// Opens the privacy policy page outside the app.
		Application.OpenURL ("http://www.game-publisher.example/privacy.html");
	}

	/// <summary>
	/// 言語切り替え(OpenPopup).
	/// </summary>
	public void OnClickLanguageChangeBtn () {
		// The popup, the back button and the language title are all set before the "More" panel
		// slides in; OnClickBackBtn undoes the button and the title.
		LanguageChangePopup.SetActive (true);
		BackBtnObj.SetActive(true);
		//言語切り替えの表示
		Title_Text.text = GameData.UI_Label ("label_language_common");
		gameObject.transform.Find ("More").GetComponent<Animation> ().Play ("More_Help_Go");
	}

	/// <summary>
	/// 言語切り替え.
	/// </summary>
	/// <param name="Obj">Object.</param>
	public void OnClickLanguagebtn (GameObject Obj) {
		//１個以外
		if(Obj.name != GameData.User_Lang){
			// A name other than ja, en or fr matches no case, leaves User_Lang as it was, and
			// still sends the request below.
			switch (Obj.name) {
			case "ja":
				//言語アクセスキーを変更
				if(GameData.User_Lang != "ja"){
					GameData.User_Lang = "ja";
					// The choice is saved locally before the server is told.
					GameData.SavePrefs();
					// The chosen language's title turns dark (RGB 69, 45, 45 out of 255) and the
					// other two turn grey (156 each), and only the chosen one's check mark stays
					// on.
					LanguageChangePopup.transform.Find ("Content/ja/TitleText").GetComponent<Text> ().color = new Color (69f / 255f, 45f / 255f, 45f / 255f);
					LanguageChangePopup.transform.Find ("Content/en/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
					LanguageChangePopup.transform.Find ("Content/fr/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
					LanguageChangePopup.transform.Find ("Content/ja/CheckMark").gameObject.SetActive (true);
					LanguageChangePopup.transform.Find ("Content/en/CheckMark").gameObject.SetActive (false);
					LanguageChangePopup.transform.Find ("Content/fr/CheckMark").gameObject.SetActive (false);
				}
				break;
			case "en":
				//言語アクセスキーを変更
				if(GameData.User_Lang != "en"){
					GameData.User_Lang = "en";
					GameData.SavePrefs();
					LanguageChangePopup.transform.Find ("Content/en/TitleText").GetComponent<Text> ().color = new Color (69f / 255f, 45f / 255f, 45f / 255f);
					LanguageChangePopup.transform.Find ("Content/ja/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
					LanguageChangePopup.transform.Find ("Content/fr/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
					LanguageChangePopup.transform.Find ("Content/en/CheckMark").gameObject.SetActive (true);
					LanguageChangePopup.transform.Find ("Content/ja/CheckMark").gameObject.SetActive (false);
					LanguageChangePopup.transform.Find ("Content/fr/CheckMark").gameObject.SetActive (false);
				}
				break;
			case "fr":
				//言語アクセスキーを変更
				if(GameData.User_Lang != "fr"){
					GameData.User_Lang = "fr";
					GameData.SavePrefs();
					LanguageChangePopup.transform.Find ("Content/fr/TitleText").GetComponent<Text> ().color = new Color (69f / 255f, 45f / 255f, 45f / 255f);
					LanguageChangePopup.transform.Find ("Content/ja/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
					LanguageChangePopup.transform.Find ("Content/en/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
					LanguageChangePopup.transform.Find ("Content/fr/CheckMark").gameObject.SetActive (true);
					LanguageChangePopup.transform.Find ("Content/ja/CheckMark").gameObject.SetActive (false);
					LanguageChangePopup.transform.Find ("Content/en/CheckMark").gameObject.SetActive (false);
				}
				break;
			default:
				break;
			}

			//言語変更
			GameObject LanguageUpdate_Ins = new GameObject ("UserSelf_Put");
			ServerRequestCtr LanguageUpdate_Ctr = LanguageUpdate_Ins.AddComponent<ServerRequestCtr> ();
			LanguageUpdate_Ctr.ApiCallback += CallBackUsersAPI;
			WWWForm Param = new WWWForm ();
			// Read after the switch, so the locale sent is the one just chosen.
			Param.AddField ("locale", GameData.User_Lang);
			Param.AddField ("version", Application.version);
			// CallBackUsersAPI ignores this response and always goes on to fetch the UI words.
			LanguageUpdate_Ctr.SetServerRequest (ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self, Param, GameData.Access_Token, string.Empty, true);

		}
	}

	/// <summary>
	/// 言語変更callback.
	/// </summary>
	/// <param name="api">Api.</param>
	/// <param name="json">Json.</param>
	void CallBackUsersAPI (ServerRequestCtr.Api api, JSONObject json) {
		//言語を取得
		UI_WordsGet ();
	}

	/// <summary>
	/// 言語変更.
	/// </summary>
	void UI_WordsGet () {
		GameObject UI_Label_Ins = new GameObject ("UI_Label_API");
		ServerRequestCtr UI_Label_Ctr = UI_Label_Ins.AddComponent<ServerRequestCtr> ();
		UI_Label_Ctr.ApiCallback += CallBackUILabelAPI;
		WWWForm Param = new WWWForm ();
		// The words request carries no form fields, and CallBackUILabelAPI handles its answer.
		UI_Label_Ctr.SetServerRequest (ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.ui_words, Param, GameData.Access_Token, string.Empty, true);
	}

	/// <summary>
	/// 言語変更callback.
	/// </summary>
	/// <param name="api">Api.</param>
	/// <param name="json">Json.</param>
	void CallBackUILabelAPI (ServerRequestCtr.Api api, JSONObject json) {
		if (null != json) {
			// The new label data is stored before any SetText call below.
			GameData.Now_Label_json = json ["data"];

			//LabelLanguageCtrスクリプトで表示文章のセット
			List<GameObject> ChildList = GetAllChildren.GetAll(this.gameObject);
			foreach (GameObject pick in ChildList) {
				// Unity objects convert to bool, so this is true only when the component exists.
				if(pick.GetComponent<LabelLanguageCtr>()){
					pick.GetComponent<LabelLanguageCtr> ().SetText ();
				}
			}
		}
	}

	/// <summary>
	/// 言語切り替えPopupの最初の表示.
	/// </summary>
	void LanguageChange_Initialization () {
		// Draws the same highlight as OnClickLanguagebtn; an unknown language leaves the picker as
		// it is in the scene.
		switch (GameData.User_Lang) {
		case "ja":
			LanguageChangePopup.transform.Find ("Content/ja/TitleText").GetComponent<Text> ().color = new Color (69f / 255f, 45f / 255f, 45f / 255f);
			LanguageChangePopup.transform.Find ("Content/en/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
			LanguageChangePopup.transform.Find ("Content/fr/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
			LanguageChangePopup.transform.Find ("Content/ja/CheckMark").gameObject.SetActive (true);
			LanguageChangePopup.transform.Find ("Content/en/CheckMark").gameObject.SetActive (false);
			LanguageChangePopup.transform.Find ("Content/fr/CheckMark").gameObject.SetActive (false);
			break;
		case "en":
			LanguageChangePopup.transform.Find ("Content/en/TitleText").GetComponent<Text> ().color = new Color (69f / 255f, 45f / 255f, 45f / 255f);
			LanguageChangePopup.transform.Find ("Content/ja/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
			LanguageChangePopup.transform.Find ("Content/fr/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
			LanguageChangePopup.transform.Find ("Content/en/CheckMark").gameObject.SetActive (true);
			LanguageChangePopup.transform.Find ("Content/ja/CheckMark").gameObject.SetActive (false);
			LanguageChangePopup.transform.Find ("Content/fr/CheckMark").gameObject.SetActive (false);
			break;
		case "fr":
			LanguageChangePopup.transform.Find ("Content/fr/TitleText").GetComponent<Text> ().color = new Color (69f / 255f, 45f / 255f, 45f / 255f);
			LanguageChangePopup.transform.Find ("Content/ja/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
			LanguageChangePopup.transform.Find ("Content/en/TitleText").GetComponent<Text> ().color = new Color (156f / 255f, 156f / 255f, 156f / 255f);
			LanguageChangePopup.transform.Find ("Content/fr/CheckMark").gameObject.SetActive (true);
			LanguageChangePopup.transform.Find ("Content/ja/CheckMark").gameObject.SetActive (false);
			LanguageChangePopup.transform.Find ("Content/en/CheckMark").gameObject.SetActive (false);
			break;
		default:
			break;
		}
	}


}
