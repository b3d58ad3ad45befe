/*
 * Shows the chapter list for one book and starts the chosen chapter in the novel screen. Start
 * asks the server for the book named by the static Book_id, and CallBackBooksAPI stores the reply
 * in GameData.Choice_Book_json. After the thumbnail is cached, Finish_DL builds one card and one
 * page mark per chapter. A start press goes through the prologue, name and saved-line checks, then
 * RestartGame or LoadStartGame fills NovelDataManager and requests the chapter's resources.
 * Backgrounds and portraits are counted as they download or are found cached, and GameStartCheck
 * opens the novel page once both groups are done, spending a honey ticket first when required.
 */
using System.Collections;
using UnityEngine;
using System.IO;
using System.Text;
using UnityEngine.UI;

// シナリオ選択画面処理用

/// <summary>
/// 選択画面処理
/// </summary>
public class BookChoiceCtr : MonoBehaviour {

    #region 声
    /// <summary>
    /// Chapter card template; Finish_DL clones it once per chapter and destroys it after the loop.
    /// </summary>
    [Header("子供")]
    [SerializeField]
    public GameObject TempleteObj = default;

    /// <summary>
    /// Page mark template; Finish_DL places one clone per chapter under MarkContentTrns, named by
    /// its zero-based index.
    /// </summary>
    [SerializeField]
    public GameObject MarkTempleteObj = default;

    /// <summary>
    /// Parent of the chapter cards; Start also takes the FlickViewChangeCtr that pages between them
    /// from this transform.
    /// </summary>
    public Transform ContentTrns = default;

    /// <summary>
    /// Parent of the page marks built in Finish_DL.
    /// </summary>
    public Transform MarkContentTrns = default;
    /// <summary>
    /// Chapter list popup. The click handlers keep only one of these three popups active at a time.
    /// </summary>
    public GameObject BookChoicePopupsObj = default;
    /// <summary>
    /// Prompt shown when a chapter is started without the prologue having been read.
    /// </summary>
    public GameObject NoReadPrologueObj = default;
    /// <summary>
    /// New-game or load-save prompt, shown only when the chosen chapter has a saved line.
    /// </summary>
    public GameObject ChoiceGameStartObj = default;
    #endregion

    /// <summary>
    /// Sprite put on NewGameBtn when a prologue with a save is offered, since a new prologue game
    /// spends no ticket.
    /// </summary>
    public Sprite NoUseTicke_Spr = default;

    // プロローグ判定
    public static bool Prologue_flg;

    //シリーズデータID
    public static string Book_id;

    //ストーリー情報
    public static int SetChapter_Number;

    #region KSコールバック
    /// <summary>
    /// メインキャンバスでのｺｰﾙﾊﾞｯｸ関数
    /// </summary>
    private MainCanvasCtr Main_Canvas_Ctr = default;

    /// <summary>
    /// サブキャンバスでのｺｰﾙﾊﾞｯｸ関数
    /// </summary>
    private SubCanvasCtr Sub_Canvas_Ctr = default;

    /// <summary>
    /// フリック
    /// </summary>
    private FlickViewChangeCtr Flick_Ctr = default;

    /// <summary>
    /// Loading indicator, turned on in Start and off when Finish_DL has built the list.
    /// </summary>
    private ConnectingCanvasCtr Connecting_Canvas = default;
    #endregion

    /// <summary>
    /// When true, Finish_DL moves SetChapter_Number past each finished chapter, so the list opens
    /// on the next one.
    /// </summary>
    private bool MyPageFlg;

    /// <summary>
    /// Total chapter count, used in the "Chapter n of m" label and as the upper clamp for
    /// SetChapter_Number.
    /// </summary>
    private int Chapter_Cnt;

    /// <summary>
    /// Shared path slot. CallBackBooksAPI sets it to the thumbnail path that TextureLoad reads, and
    /// the resource loops later overwrite it per file.
    /// </summary>
    private string FilePath = default;

    /// <summary>
    /// Id of the pressed chapter, read from the card name that Finish_DL set to the chapter id.
    /// </summary>
    private string Chapter_ID;

    /// <summary>
    /// Saved line for Chapter_ID; 0 means no save. If no chapter matches, Line_Number_Check leaves
    /// the previous value.
    /// </summary>
    private int Line_number;

    /// <summary>
    /// True only on the non-prologue new-game path; GameStartCheck then posts the ticket use before
    /// opening the novel page.
    /// </summary>
    private bool Tikect_Use;

    /// <summary>
    /// First press on a book with an empty first or last name opens name input; later presses go to
    /// the no-prologue prompt instead.
    /// </summary>
    private bool Name_Inp;

    /// <summary>
    /// ダウンロード確認用
    /// </summary>
    private bool DL_BackGround_Flg;

    /// <summary>
    /// Number of backgrounds the chapter needs; completion is when the finished count equals it.
    /// </summary>
    private int DL_Resource_backgorund_Cnt;

    /// <summary>
    /// Backgrounds downloaded, found cached or skipped so far.
    /// </summary>
    private int DL_Fin_Resource_backgorund_Cnt;

    /// <summary>
    /// ダウンロード確認用
    /// </summary>
    private bool DL_Portrait_Flg;

    /// <summary>
    /// Number of portraits the chapter needs.
    /// </summary>
    private int DL_Resource_portrait_Cnt;

    /// <summary>
    /// Portraits downloaded, found cached or skipped so far.
    /// </summary>
    private int DL_Fin_Resource_portrait_Cnt;

    /// <summary>
    /// Meta file name: the resource id with dots turned to underscores plus ".txt", so "bg01.png"
    /// becomes "bg01_png.txt".
    /// </summary>
    private string MetaDataFileName;

    /// <summary>
    /// Full path of the meta file that holds the updated_at value of the cached resource.
    /// </summary>
    private string MetaDataFilePath;

    /// <summary>
    /// 起動処理
    /// </summary>
    private void Start() {
        //参照設定
        Main_Canvas_Ctr = GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>();
        // Canvases are looked up by name, so MainCanvas, SubCanvas and ConnectingCanvas must exist
        // when this popup starts.
        Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
        // The flick controller sits on the card parent and is switched off whenever a prompt
        // covers the list.
        Flick_Ctr = ContentTrns.GetComponent<FlickViewChangeCtr>();
        Connecting_Canvas = GameObject.Find("ConnectingCanvas").GetComponent<ConnectingCanvasCtr>();
        // Starts with the list visible and both prompts hidden.
        BookChoicePopupsObj.SetActive(true);
        NoReadPrologueObj.SetActive(false);
        ChoiceGameStartObj.SetActive(false);

        // The MyPage banner's flick is switched off while this popup is open, and OnClickCloseArea
        // switches it back on.
        if (GameObject.Find("MainCanvas/MyPage/Main/MainScrollView/MainContent/Banner/Content")) {
            GameObject.Find("MainCanvas/MyPage/Main/MainScrollView/MainContent/Banner/Content").GetComponent<FlickViewChangeCtr>().enabled = false;
        }

        // Without MyPage, DontTouchArea is collapsed to zero size at the origin. With MyPage,
        // MyPageFlg becomes true only when no SubCanvas/Album object exists.
        if (!GameObject.Find("MyPage")) {
            gameObject.transform.Find("DontTouchArea").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            gameObject.transform.Find("DontTouchArea").GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
        } else {
            // Opened by the album's jump, the page opens on the chapter the jump names.
            MyPageFlg = !GameObject.Find("SubCanvas/Album");
        }

        // The loading indicator stays on until Finish_DL finishes or finds no chapters.
        Connecting_Canvas.ActiveCreateing(true);

        // Book_id is read here, so callers must set the static before this popup starts.
        GetBooksAPI();
    }

    #region UI処理
    /// <summary>
    /// 終了エリアボタン
    /// </summary>
    public void OnClickCloseArea() {
        // Undoes the banner flick lock set in Start.
        if (GameObject.Find("MainCanvas/MyPage/Main/MainScrollView/MainContent/Banner/Content")) {
            GameObject.Find("MainCanvas/MyPage/Main/MainScrollView/MainContent/Banner/Content").GetComponent<FlickViewChangeCtr>().enabled = true;
        }

        // While the novel page exists, closing reloads MyPage through the main canvas with Reload
        // cleared; otherwise this popup just destroys itself.
        if (GameObject.Find("MainCanvas/NovelPage")) {
            MyPageManager.Reload = false;
            Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, true, false, FadeCanvasCtr.Popup.None);
        } else {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 物語開始時の閉じるボタン
    /// </summary>
    public void ChoiceStartGameCloseBtn() {
        // Returns from the start prompt to the list and re-enables paging, which OnClickStartBtn
        // turned off.
        ChoiceGameStartObj.SetActive(false);
        BookChoicePopupsObj.SetActive(true);
        Flick_Ctr.enabled = true;
    }

    /// <summary>
    /// 物語スタートボタン
    /// </summary>
    /// <param name="Obj"></param>
    public void OnClickStartBtn(GameObject Obj) {
        // The button passes its card, whose name Finish_DL set to the chapter id.
        Chapter_ID = Obj.name;

        // Paging stays off while any prompt is open; ChoiceStartGameCloseBtn or FlickActive turn
        // it back on.
        Flick_Ctr.enabled = false;

        // Prologue mode skips every check. Otherwise, a book whose prologue is read or a user who
        // opted to read it goes straight to OnClickYesBtn; anyone else gets the no-prologue
        // prompt, after the name input on the first press if a name is missing.
        if (Prologue_flg == false) { //メモリーへようこそでない場合

            //プロローグを読んだ作品の場合
            if (GameData.Choice_Book_json["data"]["book"]["title"]["read_prologue"].b) {
                OnClickYesBtn();
                return;
            }

            //プロローグを読むにした場合
            if (bool.Parse(GameData.BookChoice_Read_Prologue)) {
                OnClickYesBtn();
                return;
            }

            //1人目で最初であれば名前設定画面へ
            if (GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["first_name"].str == string.Empty || GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["last_name"].str == string.Empty) {
                // Only the first press opens name input; later presses fall through to the prompt.
                if (Name_Inp == false) {
                    Name_Inp = true;
                    OnClickChangeNameBtn();
                } else {
                    BookChoicePopupsObj.SetActive(false);
                    ChoiceGameStartObj.SetActive(false);
                    NoReadPrologueObj.SetActive(true);
                    SubPopupAnimation();
                }
            } else {
                BookChoicePopupsObj.SetActive(false);
                ChoiceGameStartObj.SetActive(false);
                NoReadPrologueObj.SetActive(true);
                SubPopupAnimation();
            }

        } else {
            OnClickYesBtn();
        }
    }

    /// <summary>
    /// 名前登録画面へ移動するボタン
    /// </summary>
    public void OnClickChangeNameBtn() {
        Flick_Ctr.enabled = false;
        // Opens name input on the sub canvas with paging locked.
        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.NameInput);
    }

    /// <summary>
    /// アルバムへ行くボタン
    /// </summary>
    public void OnClickAlbumBtn() {
        Flick_Ctr.enabled = false;
        // The album reads this static title id when it opens.
        AlbumCtr.Title_ID = GameData.Choice_Book_json["data"]["book"]["title"]["id"].str;
        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.Album);
    }

    /// <summary>
    /// プロローグを読むを切り替える
    /// </summary>
    /// <param name="toggle"></param>
    public void ChangeToggle(Toggle toggle) {
        // Saves the toggle as bool text and persists it, so OnClickStartBtn can parse it on later
        // presses.
        GameData.BookChoice_Read_Prologue = toggle.isOn.ToString();
        GameData.SavePrefs();
    }

    /// <summary>
    /// プロローグ未読みで開始押した場合の処理
    /// </summary>
    public void OnClickYesBtn() {
        //保存確認
        Line_Number_Check();
        // ストーリーを始める確認ボタン
        if (Line_number != 0) {
            //保存があったときのみ出す
            if (Prologue_flg) {
                // A prologue with a save swaps in the no-ticket sprite and the prologue text,
                // because its new game costs no ticket.
                ChoiceGameStartObj.transform.Find("Content/NewGameBtn").GetComponent<Image>().sprite = NoUseTicke_Spr;
                ChoiceGameStartObj.transform.Find("Content/DiscriText").gameObject.SetActive(false);
                ChoiceGameStartObj.transform.Find("Content/PrologueDiscriText").gameObject.SetActive(true);
            } else {
                //メモリーへようこそでなければ消費チケット数が出てくる
                ChoiceGameStartObj.transform.Find("Content/DiscriText").gameObject.SetActive(true);
                // Outside prologue mode, the text that shows the ticket cost is shown instead.
                ChoiceGameStartObj.transform.Find("Content/PrologueDiscriText").gameObject.SetActive(false);
            }
            // Hides the other two popups before showing and animating the start prompt.
            NoReadPrologueObj.SetActive(false);
            BookChoicePopupsObj.SetActive(false);
            ChoiceGameStartObj.SetActive(true);
            ChoiceGameStartAnimation();
        } else {
            //保存を出さない場合
            RestartGame();
        }

    }

    /// <summary>
    /// プロローグの本選択画面へ移動
    /// </summary>
    public void OnClickMovePrologue() {
        // Switches the static Book_id to the prologue book and sets Prologue_flg before this popup
        // is destroyed. The next BookChoice popup reads both values.
        Book_id = GameData.Choice_Book_json["data"]["book"]["title"]["prologue_book_id"].str;
        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.BookChoice);
        Prologue_flg = true;
        Destroy(gameObject);
    }

    /// <summary>
    /// 物語を始めるボタン
    /// </summary>
    public void OnClickNewGame() {
        // Starts the chapter from its first line, which may spend a ticket.
        RestartGame();
    }

    /// <summary>
    /// 保存から始める
    /// </summary>
    public void OnClickLoadGame() {
        // Resumes from the saved line with no ticket.
        LoadStartGame();
    }

    public void OnClickLeftBtn() {
        // Pages the cards left through the flick controller.
        Flick_Ctr.LeftMoveBtn();
    }

    public void OnClickRightBtn() {
        // Pages the cards right through the flick controller.
        Flick_Ctr.RightMoveBtn();
    }
    #endregion

    // テクスチャーロード
    private Texture2D TextureLoad() {
        // The initial size is only a placeholder, because LoadImage resizes the texture to the
        // decoded image. It reads FilePath, not a parameter.
        Texture2D tex = new Texture2D(554, 388);
        FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
        BinaryReader bin = new BinaryReader(fs);
        // Reads the whole file into memory; the stream length is cast to int.
        byte[] imgdata = bin.ReadBytes((int)bin.BaseStream.Length);
        bin.Close();
        fs.Dispose(); fs = null;
        if (imgdata != null) {
            // LoadImage decodes PNG or JPG bytes into the texture.
            tex.LoadImage(imgdata);
        }
        return tex;
    }

    //キャンバスアニメーション
    private void Animation() {
        // Pops the whole popup in from 75% scale to its own scale over half a second, with
        // easeOutBack's overshoot.
        Hashtable ht = new Hashtable();

        ht.Add("x", 0.75f);
        ht.Add("y", 0.75f);
        ht.Add("time", 0.5f);
        ht.Add("easeType", iTween.EaseType.easeOutBack);

        iTween.ScaleFrom(gameObject, ht);
    }

    // サブポップアップのアニメーション
    private void SubPopupAnimation() {
        // Same pop-in, applied to the no-prologue prompt.
        Hashtable ht = new Hashtable();

        ht.Add("x", 0.75f);
        ht.Add("y", 0.75f);
        ht.Add("time", 0.5f);
        ht.Add("easeType", iTween.EaseType.easeOutBack);

        iTween.ScaleFrom(NoReadPrologueObj, ht);
    }

    // スタートボタン押した時のアニメーション
    private void ChoiceGameStartAnimation() {
        // Same pop-in, applied to the start prompt.
        Hashtable ht = new Hashtable();

        ht.Add("x", 0.75f);
        ht.Add("y", 0.75f);
        ht.Add("time", 0.5f);
        ht.Add("easeType", iTween.EaseType.easeOutBack);

        iTween.ScaleFrom(ChoiceGameStartObj, ht);
    }

    /// <summary>
    /// Scans the chapter list for Chapter_ID and stops at the first match.
    /// </summary>
    private void Line_Number_Check() {
        foreach (JSONObject json in GameData.Choice_Book_json["data"]["book"]["chapters"].list) {
            if (json["id"].str == Chapter_ID) {
                // line_number arrives as a JSON number and is truncated to int.
                Line_number = (int)json["line_number"].n;
                break;
            }
        }
    }

    #region 画像データＤＬ
    //最初からスタート
    private void RestartGame() {
        // Outside prologue mode, at least one honey ticket is required. With none, the shop opens
        // preset to one honey ticket with the shortage message, and nothing starts.
        if (!Prologue_flg) {

            if (GameData.Honey_Ticket > 0) {
                NovelDataManager.ExScenario = false;

                NovelDataManager.Chapter_ID = Chapter_ID;

                //ロード対策
                NovelDataManager.local_chapter_id = string.Empty;

                // Zero starts the chapter from its first line.
                NovelDataManager.Line_Cnt = 0;

                // The ticket is not spent here; GameStartCheck spends it after all resources are
                // ready.
                Tikect_Use = true;

                GetResourceAPI();
            } else {
                SubShopCtr.BuyItemType = SubShopCtr.ItemType.Honey_Ticket;
                SubShopCtr.Choice_Main_Text = GameData.UI_Label("common_ticket_shortage");
                SubShopCtr.Choice_Stone_Cnt = 1;
                SubShopCtr.Product_ID = "honey_ticket_1";

                Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.SubShop);

            }
        } else {
            // The prologue path skips the ticket check, spends nothing and does not clear
            // local_chapter_id.
            NovelDataManager.ExScenario = false;

            NovelDataManager.Chapter_ID = Chapter_ID;

            NovelDataManager.Line_Cnt = 0;

            Tikect_Use = false;

            GetResourceAPI();
        }
    }

    /// <summary>
    /// ストーリーを始める。(保存有り常に出来からスタート)
    /// </summary>
    private void LoadStartGame() {
        // Resumes at Line_number, which Line_Number_Check filled from the same chapter entry.
        NovelDataManager.ExScenario = false;

        NovelDataManager.Chapter_ID = Chapter_ID;

        //保存があることが確認されていて、保存の番号を格納
        NovelDataManager.Line_Cnt = Line_number;

        Tikect_Use = false;

        GetResourceAPI();
    }

    // 背景と立ち絵のダウンロード完了して、ストーリー制御に移る
    private void GameStartCheck() {
        //ダウンロード終わってなければ何もしない
        if (DL_Portrait_Flg == false || DL_BackGround_Flg == false) {
            // Each resource group calls this when it completes, so it returns until both flags are
            // set and proceeds on the second call.
            return;
        }

        // Tells the novel side whether this run is a prologue.
        if (!Prologue_flg) {
            NovelDataManager.Prologue = false;

            // With a ticket to spend, navigation waits for CallBackItemUseAPI to confirm the post.
            if (Tikect_Use) {
                //APIを叩きStoryを開始
                PostHoneyTiket();

            } else {

                //画面に遷移
                Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.NovelPage, true, false, FadeCanvasCtr.Popup.Loading);
            }
        } else {
            //プロローグの場合
            NovelDataManager.Prologue = true;

            //画面に遷移
            Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.NovelPage, true, false, FadeCanvasCtr.Popup.Loading);
        }
    }
    #endregion

    /// <summary>
    /// Public hook that turns paging back on.
    /// </summary>
    public void FlickActive() {
        Flick_Ctr.enabled = true;
    }

    #region MetaData処理
    /// <summary>
    /// CreateText creates or truncates the file, and WriteAllText then replaces its contents. The
    /// meta folder must already exist, or CreateText throws.
    /// </summary>
    private void MetaTextSave(string path, string text) {
        StreamWriter sw = File.CreateText(path);
        sw.Close();
        File.WriteAllText(path, text);
        sw.Close();
    }

    /// <summary>
    /// Reads the whole meta file as UTF-8; callers compare it with updated_at by exact string
    /// equality.
    /// </summary>
    private string MetaTextRead(string path) {
        string t = string.Empty;
        FileInfo fi = new FileInfo(path);
        using (StreamReader sr = new StreamReader(fi.OpenRead(), Encoding.UTF8)) {
            t = sr.ReadToEnd();
            sr.Close();
        }
        return t;
    }
    #endregion

    #region API通信情報

    /// <summary>
    /// 本情報取得
    /// </summary>
    private void GetBooksAPI() {
        // Each request gets its own host object and ServerRequestCtr. The reply arrives in
        // CallBackBooksAPI from a GET on books with "/" + Book_id and an empty form.
        GameObject Book_API = new GameObject("Book_API");
        ServerRequestCtr Books_API = Book_API.AddComponent<ServerRequestCtr>();
        Books_API.ApiCallback += CallBackBooksAPI;
        WWWForm wwwForm = new WWWForm();
        Books_API.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.books, wwwForm, GameData.Access_Token, "/" + Book_id, true);
    }

    /// <summary>
    /// ハニーチケット消費
    /// </summary>
    private void PostHoneyTiket() {
        // Posts count=1 to the user's ticket item endpoint; CallBackItemUseAPI then opens the
        // novel page.
        GameObject Item_Use_API = new GameObject("Item_Use_API");
        ServerRequestCtr Item_Use = Item_Use_API.AddComponent<ServerRequestCtr>();
        Item_Use.ApiCallback += CallBackItemUseAPI;
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("count", 1);
        Item_Use.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_items, wwwForm, GameData.Access_Token, "/ticket", true);
    }

    /// <summary>
    /// リソース取得
    /// </summary>
    private void GetResourceAPI() {
        // Requests the resource list for the chapter that RestartGame or LoadStartGame stored in
        // NovelDataManager.Chapter_ID.
        GameObject Chapter_Resources_API = new GameObject("Chapter_Resources_API");
        ServerRequestCtr Chapter_Resources = Chapter_Resources_API.AddComponent<ServerRequestCtr>();
        Chapter_Resources.ApiCallback += CallBackChaptersAPI;
        WWWForm wwwForm = new WWWForm();
        Chapter_Resources.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.chapters, wwwForm, GameData.Access_Token, "/" + NovelDataManager.Chapter_ID + "/resources", true);
    }
    #endregion

    #region コールバック情報

    /// <summary>
    /// A null reply is only logged, so no cards are built and the loading indicator is not turned
    /// off.
    /// </summary>
    private void CallBackBooksAPI(ServerRequestCtr.Api api, JSONObject json) {
        //エラー対策
        if (json != null) {
            // Stored globally, because Finish_DL, the click handlers and Line_Number_Check all
            // read this book JSON.
            GameData.Choice_Book_json = json;

            //サムネイルpathがあるか
            if (!json["data"]["book"]["main_image_id"].IsNull) {

                //なかったら
                FilePath = Application.persistentDataPath + "/resource/texture/bookchoice/" + json["data"]["book"]["main_image_id"].str;
                // A missing cached thumbnail is downloaded, and Finish_DL runs from the download
                // callback. A cached one calls Finish_DL at once.
                if (!File.Exists(FilePath)) {
                    GameObject Book = new GameObject(json["data"]["book"]["main_image_id"].str);
                    TextureRequestCtr BookImg = Book.AddComponent<TextureRequestCtr>();
                    BookImg.TextureDL_Callback += Finish_DL;
                    BookImg.SetTextureRequest(TextureRequestCtr.TextureType.BookChoice, json["data"]["book"]["main_image_url"].str, json["data"]["book"]["main_image_id"].str, false);
                } else {
                    Finish_DL(TextureRequestCtr.TextureType.BookChoice, FilePath);
                }
            } else {
                // With no image id, the empty path tells Finish_DL to leave every thumbnail unset.
                Finish_DL(TextureRequestCtr.TextureType.BookChoice, string.Empty);
            }
        } else {
            Debug.LogError("BOOK API CALL BACK JSON NULL!!");
        }
    }

    /// <summary>
    /// Builds the chapter cards from Choice_Book_json once the thumbnail is ready. The path
    /// argument only decides whether a thumbnail is shown.
    /// </summary>
    private void Finish_DL(TextureRequestCtr.TextureType type, string path) {
        // With no chapters, only the loading indicator is turned off.
        if (GameData.Choice_Book_json["data"]["book"]["chapters"].Count != 0) {
            // Zero-based index of the current card, also used to look up the previous chapter.
            int Chapter_Number = 0;

            Chapter_Cnt = GameData.Choice_Book_json["data"]["book"]["chapters"].Count;

            foreach (JSONObject json in GameData.Choice_Book_json["data"]["book"]["chapters"].list) {
                GameObject ChapterTitle = Instantiate(TempleteObj);
                ChapterTitle.transform.SetParent(ContentTrns, false);
                // OnClickStartBtn reads this name back as Chapter_ID.
                ChapterTitle.name = json["id"].str;
                if (path != string.Empty) {
                    // Every card gets the same book thumbnail, loaded again as a new texture for
                    // each card.
                    ChapterTitle.transform.Find("Thumbnail").GetComponent<RawImage>().texture = TextureLoad();
                }

                // Rich text: a small dark title_name line over a larger gold line with the name
                // and position. For the third of five chapters, the second line ends "Chapter 3 of
                // 5".
                ChapterTitle.transform.Find("Content/Title/Text").GetComponent<Text>().text = "<size=18><color=#452D2D>" + GameData.UnEscape(json["title_name"].str) + "</color></size>" +
                    // 作品名
                    "\n<" +
                    // サイズ指定
                    "size=25>" +
                    // カラー指定
                    "<color=#A98A3C>" +
                    // 作品の題名

                    GameData.UnEscape(json["name"].str) +
                    // 改行タグ
                    "\n" +
                    // 章名
                    "Chapter " + (Chapter_Number + 1) + " of " + Chapter_Cnt +
                    "</" +
                    // どの指定の終了を示すか
                    "color" +
                    // 指定終わり
                    ">" +
                    // 指定終わり
                    "</" +
                    // どの指定の終了を示すか
                    "size" +
                    // 指定終わり
                    ">";
                ChapterTitle.SetActive(true);

                // A released chapter is playable if it is the first, or if the previous chapter
                // has finish_even_once. Otherwise its Button component is destroyed, its label
                // cleared and the lock overlay shown.
                if (!json["comingSoon"].b) {

                    if (Chapter_Number == 0) {
                        ChapterTitle.transform.Find("Content/Description").GetComponent<Text>().text = GameData.UnEscape(json["description"].str);
                        ChapterTitle.transform.Find("Thumbnail/No_Open").gameObject.SetActive(false);
                        ChapterTitle.transform.Find("Thumbnail/CommingSoon").gameObject.SetActive(false);
                        ChapterTitle.transform.Find("Content/StartBtn/LockBtnImg").gameObject.SetActive(false);
                    } else if (Chapter_Number < GameData.Choice_Book_json["data"]["book"]["chapters"].Count) {
                        if (GameData.Choice_Book_json["data"]["book"]["chapters"][Chapter_Number - 1]["finish_even_once"].b) {
                            ChapterTitle.transform.Find("Content/Description").GetComponent<Text>().text = GameData.UnEscape(json["description"].str);
                            ChapterTitle.transform.Find("Thumbnail/No_Open").gameObject.SetActive(false);
                            ChapterTitle.transform.Find("Thumbnail/CommingSoon").gameObject.SetActive(false);
                            ChapterTitle.transform.Find("Content/StartBtn/LockBtnImg").gameObject.SetActive(false);
                        } else {
                            ChapterTitle.transform.Find("Content/Description").GetComponent<Text>().text = GameData.UI_Label("common_chapter_no_prologue");
                            Destroy(ChapterTitle.transform.Find("Content/StartBtn").GetComponent<Button>());
                            ChapterTitle.transform.Find("Content/StartBtn/Text").GetComponent<Text>().text = string.Empty;
                            ChapterTitle.transform.Find("Thumbnail/No_Open").gameObject.SetActive(true);
                            ChapterTitle.transform.Find("Thumbnail/CommingSoon").gameObject.SetActive(false);
                            ChapterTitle.transform.Find("Content/StartBtn/LockBtnImg").gameObject.SetActive(true);
                        }
                    }
                }
                else {
                    // A coming-soon chapter shows its description under the same unlock rule, but
                    // it always gets the CommingSoon overlay and the lock, and its button is
                    // removed.
                    if (Chapter_Number == 0 || GameData.Choice_Book_json["data"]["book"]["chapters"][Chapter_Number - 1]["finish_even_once"].b) {
                        ChapterTitle.transform.Find("Content/Description").GetComponent<Text>().text = GameData.UnEscape(json["description"].str);
                    } else {
                        ChapterTitle.transform.Find("Content/Description").GetComponent<Text>().text = GameData.UI_Label("common_chapter_no_prologue");
                    }
                    ChapterTitle.transform.Find("Thumbnail/No_Open").gameObject.SetActive(false);
                    ChapterTitle.transform.Find("Thumbnail/CommingSoon").gameObject.SetActive(true);
                    ChapterTitle.transform.Find("Content/StartBtn/LockBtnImg").gameObject.SetActive(true);
                    Destroy(ChapterTitle.transform.Find("Content/StartBtn").GetComponent<Button>());
                    ChapterTitle.transform.Find("Content/StartBtn/Text").GetComponent<Text>().text = string.Empty;
                }

                // Each finished chapter adds one, clamped at the last index. With 4 chapters,
                // SetChapter_Number at 0 and chapters 0 and 1 finished, it ends at 2; with all
                // finished it runs 1, 2, 3 and stays 3.
                if (MyPageFlg) {
                    if (GameData.Choice_Book_json["data"]["book"]["chapters"][Chapter_Number]["finish_even_once"].b) {
                        if (Chapter_Cnt - 1 <= SetChapter_Number) {
                            SetChapter_Number = Chapter_Cnt - 1;
                        } else {
                            SetChapter_Number++;
                        }
                    }

                }

                // One page mark per card, named by its index.
                GameObject MarkObj = Instantiate(MarkTempleteObj);
                MarkObj.transform.SetParent(MarkContentTrns, false);
                MarkObj.name = Chapter_Number.ToString();

                Chapter_Number++;
            }

            // The templates are destroyed after use, so the list is built once per popup.
            Destroy(TempleteObj);
            Destroy(MarkTempleteObj);

            //フリック
            Flick_Ctr.Flick_content = FlickViewChangeCtr.FlickContent.Chapter;
            // Paging covers indexes 0 to the last card and opens on SetChapter_Number.
            Flick_Ctr.ContentMaxNumber = Chapter_Number - 1;
            Flick_Ctr.ContentNowNumber = SetChapter_Number;
            Flick_Ctr.SetDefaultPosition();
            // The list is ready, so the loader is hidden and the popup pops in.
            Connecting_Canvas.ActiveCreateing(false);
            Animation();
        } else {
            Connecting_Canvas.ActiveCreateing(false);
        }
    }

    /// <summary>
    /// The novel page opens only when the ticket post returns a non-null reply; otherwise nothing
    /// happens.
    /// </summary>
    private void CallBackItemUseAPI(ServerRequestCtr.Api api, JSONObject json) {
        //エラー対策
        if (json != null) {
            //画面に遷移
            Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.NovelPage, true, false, FadeCanvasCtr.Popup.Loading);
        }
    }

    /// <summary>
    /// A null reply returns with neither done flag set, so the game does not start.
    /// </summary>
    private void CallBackChaptersAPI(ServerRequestCtr.Api api, JSONObject json) {

        //エラー対策
        if (json == null) {
            return;
        }

        JSONObject BackGround_Array = null;
        JSONObject Portrait_Array = null;
        GameObject Download_Obj = default;

        // Both expected counts are set before either loop runs, because a cached resource calls
        // its completion callback at once and could otherwise meet a count that is not set yet.
        if (json["data"]["backgrounds"] != null) {
            BackGround_Array = json["data"]["backgrounds"];
            DL_Resource_backgorund_Cnt = BackGround_Array.Count;
        }

        if (json["data"]["portraits"] != null) {
            Portrait_Array = json["data"]["portraits"];
            DL_Resource_portrait_Cnt = Portrait_Array.Count;
        }

        // A missing or empty background list marks the group done at once.
        if (BackGround_Array != null) {
            if (BackGround_Array.Count != 0) {
                foreach (JSONObject json_BackGround in BackGround_Array.list) {

                    //エラー対策
                    if (json_BackGround["id"].IsNull) {
                        // Nothing to download, so it counts as done.
                        CallBackBackGroundResourceAPI(TextureRequestCtr.TextureType.BackGround, string.Empty);
                        continue;
                    }

                    // Cached file path and meta path are built from the resource id.
                    FilePath = Application.persistentDataPath + "/resource/texture/adventure/background/" + json_BackGround["id"].str;
                    MetaDataFileName = json_BackGround["id"].str.Replace(".", "_") + ".txt";
                    MetaDataFilePath = Application.persistentDataPath + "/resource/texture/adventure/background/meta/" + MetaDataFileName;

                    // Three cases. With no cached file, the meta is written and the file downloads
                    // under a shared Download_BackGround parent. With a file but no meta, the file
                    // is deleted and downloaded again. With both, it downloads again only if the
                    // stored updated_at differs.
                    if (!File.Exists(FilePath)) {

                        Download_Obj = GameObject.Find("Download_BackGround");
                        if (Download_Obj == null) {
                            Download_Obj = new GameObject("Download_BackGround");
                        }

                        // The meta is written before the download finishes.
                        MetaTextSave(MetaDataFilePath, json_BackGround["updated_at"].str);

                        GameObject BackGround_Object = new GameObject(json_BackGround["id"].str);
                        BackGround_Object.transform.SetParent(Download_Obj.transform, false);

                        TextureRequestCtr BackGround_Img = BackGround_Object.AddComponent<TextureRequestCtr>();
                        BackGround_Img.TextureDL_Callback += CallBackBackGroundResourceAPI;
                        BackGround_Img.SetTextureRequest(TextureRequestCtr.TextureType.BackGround, json_BackGround["resource_url"].str, json_BackGround["id"].str, true);
                    } else if (!File.Exists(MetaDataFilePath)) {

                        // A file with no meta can't be checked for freshness, so it is replaced.
                        File.Delete(FilePath);

                        MetaTextSave(MetaDataFilePath, json_BackGround["updated_at"].str);
                        GameObject BackGround_Object = new GameObject(json_BackGround["id"].str);
                        TextureRequestCtr BackGround_Img = BackGround_Object.AddComponent<TextureRequestCtr>();
                        BackGround_Img.TextureDL_Callback += CallBackBackGroundResourceAPI;
                        BackGround_Img.SetTextureRequest(TextureRequestCtr.TextureType.BackGround, json_BackGround["resource_url"].str, json_BackGround["id"].str, true);
                    } else {
                        string MetaData = MetaTextRead(MetaDataFilePath);
                        // Any difference in the updated_at text, even formatting, triggers a new
                        // download.
                        if (MetaData != json_BackGround["updated_at"].str) {
                            File.Delete(FilePath);

                            MetaTextSave(MetaDataFilePath, json_BackGround["updated_at"].str);
                            GameObject BackGround_Object = new GameObject(json_BackGround["id"].str);
                            TextureRequestCtr BackGround_Img = BackGround_Object.AddComponent<TextureRequestCtr>();
                            BackGround_Img.TextureDL_Callback += CallBackBackGroundResourceAPI;
                            BackGround_Img.SetTextureRequest(TextureRequestCtr.TextureType.BackGround, json_BackGround["resource_url"].str, json_BackGround["id"].str, true);
                        } else {
                            // A fresh cached file counts as finished at once.
                            CallBackBackGroundResourceAPI(TextureRequestCtr.TextureType.BackGround, string.Empty);
                        }
                    }
                }
            } else {
                // An empty list needs no downloads.
                DL_BackGround_Flg = true;
                Debug.Log("背景リソースなし");
                GameStartCheck();
            }
        } else {
            // A missing list needs no downloads.
            DL_BackGround_Flg = true;
            Debug.Log("背景リソースなし");
            GameStartCheck();
        }

        // Portraits follow the same three cache cases as backgrounds, with the portrait folders
        // and a Download_Portrait parent.
        if (Portrait_Array != null) {
            if (Portrait_Array.Count != 0) {
                foreach (JSONObject json_Portrait in Portrait_Array.list) {
                    //エラー対策
                    if (json_Portrait["id"].IsNull) {
                        // Nothing to download, so it counts as done.
                        CallBackPortraitResourceAPI(TextureRequestCtr.TextureType.Portrait, string.Empty);
                        continue;
                    }

                    FilePath = Application.persistentDataPath + "/resource/texture/adventure/portrait/" + json_Portrait["id"].str;
                    MetaDataFileName = json_Portrait["id"].str.Replace(".", "_") + ".txt";
                    MetaDataFilePath = Application.persistentDataPath + "/resource/texture/adventure/portrait/meta/" + MetaDataFileName;

                    if (!File.Exists(FilePath)) {

                        Download_Obj = GameObject.Find("Download_Portrait");
                        if (Download_Obj == null) {
                            Download_Obj = new GameObject("Download_Portrait");
                        }

                        // The meta is written before the portrait download finishes.
                        MetaTextSave(MetaDataFilePath, json_Portrait["updated_at"].str);

                        GameObject Portrait_GameObject = new GameObject(json_Portrait["id"].str);
                        Portrait_GameObject.transform.SetParent(Download_Obj.transform, false);

                        TextureRequestCtr Portrait_Img = Portrait_GameObject.AddComponent<TextureRequestCtr>();
                        Portrait_Img.TextureDL_Callback += CallBackPortraitResourceAPI;
                        Portrait_Img.SetTextureRequest(TextureRequestCtr.TextureType.Portrait, json_Portrait["resource_url"].str, json_Portrait["id"].str, true);
                    } else if (!File.Exists(MetaDataFilePath)) {

                        // A portrait file with no meta is replaced.
                        File.Delete(FilePath);

                        MetaTextSave(MetaDataFilePath, json_Portrait["updated_at"].str);
                        GameObject Portrait_GameObject = new GameObject(json_Portrait["id"].str);
                        TextureRequestCtr Portrait_Img = Portrait_GameObject.AddComponent<TextureRequestCtr>();
                        Portrait_Img.TextureDL_Callback += CallBackPortraitResourceAPI;
                        Portrait_Img.SetTextureRequest(TextureRequestCtr.TextureType.Portrait, json_Portrait["resource_url"].str, json_Portrait["id"].str, true);
                    } else {
                        string MetaData = MetaTextRead(MetaDataFilePath);
                        // Exact text comparison of the stored and current updated_at.
                        if (MetaData != json_Portrait["updated_at"].str) {
                            File.Delete(FilePath);

                            MetaTextSave(MetaDataFilePath, json_Portrait["updated_at"].str);
                            GameObject Portrait_GameObject = new GameObject(json_Portrait["id"].str);
                            TextureRequestCtr Portrait_Img = Portrait_GameObject.AddComponent<TextureRequestCtr>();
                            Portrait_Img.TextureDL_Callback += CallBackPortraitResourceAPI;
                            Portrait_Img.SetTextureRequest(TextureRequestCtr.TextureType.Portrait, json_Portrait["resource_url"].str, json_Portrait["id"].str, true);
                        } else {
                            // A fresh cached portrait counts as finished at once.
                            CallBackPortraitResourceAPI(TextureRequestCtr.TextureType.Portrait, string.Empty);
                        }
                    }
                }
            } else {
                // An empty portrait list needs no downloads.
                DL_Portrait_Flg = true;
                Debug.Log("立ち絵リソースなし");
                GameStartCheck();
            }
        } else {
            // A missing portrait list needs no downloads.
            DL_Portrait_Flg = true;
            Debug.Log("立ち絵リソースなし");
            GameStartCheck();
        }
    }

    /// <summary>
    /// Counts each finished, cached or skipped background. With 3 backgrounds, 2 cached and 1
    /// downloading, the count reaches 3 when the download callback fires, and only then is the flag
    /// set.
    /// </summary>
    private void CallBackBackGroundResourceAPI(TextureRequestCtr.TextureType type, string path) {
        DL_Fin_Resource_backgorund_Cnt++;
        if (DL_Resource_backgorund_Cnt == DL_Fin_Resource_backgorund_Cnt) {
            DL_BackGround_Flg = true;
            Debug.Log("背景画像完了");
            GameStartCheck();
        }
    }

    /// <summary>
    /// Same counting for portraits; reaching the expected count sets the flag and lets
    /// GameStartCheck continue.
    /// </summary>
    private void CallBackPortraitResourceAPI(TextureRequestCtr.TextureType type, string path) {
        DL_Fin_Resource_portrait_Cnt++;
        if (DL_Resource_portrait_Cnt == DL_Fin_Resource_portrait_Cnt) {
            DL_Portrait_Flg = true;
            Debug.Log("立ち絵画像完了");
            GameStartCheck();
        }
    }
    #endregion
}
