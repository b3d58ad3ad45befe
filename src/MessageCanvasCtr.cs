/*
 * Shows one modal popup whose buttons depend on a MessageType. ActivePopup fills the title, text
 * and labels, rewires BtnObj's click listener and, for Error and Album, clones it into a second
 * button. The popup then scales in with iTween. Button actions close the popup, quit (first
 * posting novel progress through a temporary ServerRequestCtr when a NovelPage is open), open the
 * mailer or store URL, return to MyPage, or jump to a book chapter. Album callers are expected to
 * set Jump_Book_ID and Jump_Chapter_Number before JumpBook runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageCanvasCtr : MonoBehaviour 
{
	public enum MessageType
	{
		Normal = 0,
		ServerError,
		Error,
		ForceUpdate,
		Album,
		NoMoveAlbum,
		TextureLoad_Missing,
		Maintenance,
	};

	void Awake()
	{
		// Inspector fields left empty fall back to fixed child paths under Popup/Window, and the
		// popup starts hidden.
		if (Popup == null)
		{
			Popup = gameObject.transform.Find("Popup").gameObject;
		}
		if (BtnObj == null)
		{
			BtnObj = gameObject.transform.Find("Popup/Window/Btn").gameObject;
		}
		if (BtnsTrans == null)
		{
			BtnsTrans = gameObject.transform.Find("Popup/Window/Btns");
		}
		if (TitleText == null)
		{
			TitleText = gameObject.transform.Find("Popup/Window/TitleText").GetComponent<Text>();
		}
		if (DescriText == null)
		{
			DescriText = gameObject.transform.Find("Popup/Window/DescriText").GetComponent<Text>();
		}

		if(Popup.activeSelf)
		{
			Popup.SetActive(false);
		}
	}

	public GameObject Popup;
	public GameObject BtnObj;
	public Transform BtnsTrans;
	public Text TitleText;
	public Text DescriText;

	/// <summary>
	/// ExceptionCtr fills these in debug mode before showing an Error popup.
	/// </summary>
	public string Error_condition;
	public string Error_stackTrace;
	public string app_store_url;
	public string google_play_url;
	/// <summary>
	/// Read only by JumpBook, so they must be set before an Album popup's first button is pressed.
	/// </summary>
	public string Jump_Book_ID;
	public int Jump_Chapter_Number;

	/// <summary>
	/// The extra button exists only for Error and Album popups; CloseBtn, ForceMyPage and JumpBook
	/// destroy it.
	/// </summary>
	private GameObject Btn2Obj;

	public void ActivePopup(MessageType type, string title, string descri, string btn, string btn2 = "")
	{
		// A second request while a popup is showing is ignored, so the first message wins and its
		// button keeps its action.
		if(!Popup.activeSelf)
		{
			// BtnObj is reused for every popup, so its old action is cleared before the new one is
			// added.
			BtnObj.GetComponent<Button>().onClick.RemoveAllListeners();
			switch(type)
			{
				case MessageType.Normal:

					// Each case reparents the main button under BtnsTrans before filling in the
					// texts.
					BtnObj.transform.SetParent(BtnsTrans);
					BtnObj.GetComponent<Button>().onClick.AddListener(() => 
						{
							CloseBtn();
						});
					TitleText.text = title;
					DescriText.text = descri;
					BtnObj.transform.Find("Text").GetComponent<Text>().text = btn;
					Popup.SetActive(true);

					break;

				case MessageType.ServerError:

					BtnObj.transform.SetParent(BtnsTrans);
					BtnObj.GetComponent<Button>().onClick.AddListener(() => 
						{
							ForceMyPage();
						});
					TitleText.text = title;
					DescriText.text = descri;
					BtnObj.transform.Find("Text").GetComponent<Text>().text = btn;
					Popup.SetActive(true);

					break;

				case MessageType.Error:

					BtnObj.transform.SetParent(BtnsTrans);
					BtnObj.GetComponent<Button>().onClick.AddListener(() => 
						{
							QuitBtn();
						});

					// The clone is added after BtnObj under BtnsTrans, so the two buttons appear
					// side by side, and it gets its own listener.
					Btn2Obj = Instantiate(BtnObj);
					Btn2Obj.transform.SetParent(BtnsTrans, false);
					Btn2Obj.GetComponent<Button>().onClick.AddListener(() => 
						{
							MailBtn();
						});
					TitleText.text = title;
					DescriText.text = descri;
					BtnObj.transform.Find("Text").GetComponent<Text>().text = btn;
					Btn2Obj.transform.Find("Text").GetComponent<Text>().text = btn2;

					Popup.SetActive(true);

					break;

				case MessageType.ForceUpdate:

					BtnObj.transform.SetParent(BtnsTrans);
					// Pressing this opens google_play_url but leaves the popup open, so the user
					// cannot dismiss it.
					BtnObj.GetComponent<Button>().onClick.AddListener(() => 
						{
							ForceStoreMove();
						});
					TitleText.text = title;
					DescriText.text = descri;
					BtnObj.transform.Find("Text").GetComponent<Text>().text = btn;
					Popup.SetActive(true);

					break;

				case MessageType.Album:

					BtnObj.transform.SetParent(BtnsTrans);
					BtnObj.GetComponent<Button>().onClick.AddListener(() => 
						{
							JumpBook();
						});

					Btn2Obj = Instantiate(BtnObj);
					Btn2Obj.transform.SetParent(BtnsTrans, false);
					Btn2Obj.GetComponent<Button>().onClick.AddListener(() => 
						{
							CloseBtn();
						});

					TitleText.text = title;
					DescriText.text = descri;
					BtnObj.transform.Find("Text").GetComponent<Text>().text = btn;
					Btn2Obj.transform.Find("Text").GetComponent<Text>().text = btn2;

					Popup.SetActive(true);

					break;

				case MessageType.NoMoveAlbum:

					BtnObj.transform.SetParent(BtnsTrans);
					BtnObj.GetComponent<Button>().onClick.AddListener(() => 
						{
							CloseBtn();
						});
					TitleText.text = title;
					DescriText.text = descri;
					BtnObj.transform.Find("Text").GetComponent<Text>().text = btn;
					Popup.SetActive(true);

					break;

				case MessageType.TextureLoad_Missing:

					BtnObj.transform.SetParent(BtnsTrans);
					BtnObj.GetComponent<Button>().onClick.AddListener(() => 
						{
							CloseBtn();
						});
					TitleText.text = title;
					DescriText.text = descri;
					BtnObj.transform.Find("Text").GetComponent<Text>().text = btn;
					Popup.SetActive(true);

					break;

				case MessageType.Maintenance:
					BtnObj.transform.SetParent(BtnsTrans);
					// As with Error, the single button quits, posting novel progress first when
					// needed.
					BtnObj.GetComponent<Button>().onClick.AddListener(() => 
						{
							QuitBtn();
						});

					TitleText.text = title;
					DescriText.text = descri;
					BtnObj.transform.Find("Text").GetComponent<Text>().text = btn;

					Popup.SetActive(true);

					break;
			}
			// The popup grows from 75% to its current scale over 0.5 seconds with an easeOutBack
			// overshoot.
			iTween.ScaleFrom(Popup, iTween.Hash("x", 0.75f, "y", 0.75f, "time", 0.5f, "easeType", iTween.EaseType.easeOutBack));
		}
	}

	public void CloseBtn()
	{
		Destroy(Btn2Obj);
		Popup.SetActive(false);
	}

	public void QuitBtn()
	{
		Debug.Log("ゲーム終了");

        //posting novel page saving
        if (GameObject.Find("MainCanvas/NovelPage"))
        {

            PostScenarioSave();

        }
        else
        {
            Application.Quit();
        }
	}

	public void MailBtn()
	{
		Debug.Log("メーラー起動");
		gameObject.GetComponent<MailCtr>().OnClickMailBtn();
	}

	public void ForceStoreMove()
	{
		Debug.Log("強制ストアリンク");
		Application.OpenURL(google_play_url);
	}

	public void ForceMyPage()
	{
		Destroy(Btn2Obj);
		Debug.Log("強制マイページボタン押下");
		GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>().CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, true, false, FadeCanvasCtr.Popup.None);
		Popup.SetActive(false);
	}

	public void JumpBook()
	{
		Destroy(Btn2Obj);
		Debug.Log("アルバムからブック詳細へ");

		BookChoiceCtr.Book_id = Jump_Book_ID;
		// The chapter is handed on one lower; a Jump_Chapter_Number of 3 is passed on as 2.
		BookChoiceCtr.SetChapter_Number = Jump_Chapter_Number - 1;

		GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>().CallSubCanvasPrefab(SubCanvasCtr.SubPopup.BookChoice);

		Popup.SetActive(false);
	}


    private void PostScenarioSave()
    {
        // A new GameObject hosts the request component, so each save gets its own
        // ServerRequestCtr.
        GameObject tempObj = new GameObject("User_FinishChapter_API");
        ServerRequestCtr serverRequest = tempObj.AddComponent<ServerRequestCtr>();
        serverRequest.ApiCallback += CallBackSenarioSave;

        WWWForm form = new WWWForm();

        form.AddField("line_number", NovelDataManager.Line_Cnt);
        // The current line is sent with finished set to "false", recording a mid-chapter position.
        form.AddField("finished", "false");

        // The path suffix is "/" plus the regular chapter ID, or the ExScenario ID when an extra
        // scenario is playing.
        if (NovelDataManager.ExScenario == false)
        {
            serverRequest.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_chapters, form, GameData.Access_Token, "/" + NovelDataManager.Chapter_ID, true);
        }
        else
        {
            serverRequest.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_chapters,
                                            form, GameData.Access_Token, "/" + NovelDataManager.ExScenario_ID, true);
        }


    }


    /// <summary>
    /// The API and JSON arguments are ignored, so the app quits whatever the server answers.
    /// </summary>
    private void CallBackSenarioSave(ServerRequestCtr.Api api, JSONObject json)
    {

        // The save has been answered, so the app quits now.
        Application.Quit();
    }
}
