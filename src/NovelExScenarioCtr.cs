/*
 * Runs the paid extra-scenario branch of the novel. A popup offers a choice and checks whether the
 * user already owns it, then either lets them read it or spends stones, sending them to the shop
 * when they lack enough. SetExScenario stores the choice data in static fields that Start, the
 * click handlers and the API calls read later. Reading or paying starts a chain of server
 * callbacks: stone use, then a progress update, then the chapter's resource list. Each background
 * and portrait image is downloaded or checked against a stored updated_at text, and the novel page
 * opens once both kinds are counted complete.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;

/// <summary>
/// The current choice lives in static fields, so every instance shares one choice at a time. The
/// per-instance fields hold the purchase result and the download counters for the sync in progress.
/// </summary>
public class NovelExScenarioCtr : MonoBehaviour
{

    #region Variable Settings

    //----- Variable Settings -----
    /// <summary>アクルポップアップ</summary>
    public GameObject AccruePopup;
    /// <summary>説明文ポップアップ</summary>
    public GameObject DescriPopup;
    /// <summary>課金オブジェクト</summary>
    public GameObject PurChaseContentObj;
    /// <summary>本編オブジェクト</summary>
    public GameObject ContentObj;
    /// <summary>エクストラボタンオブジェクト</summary>
    public GameObject ExScenarioBtnObj;
    /// <summary>ユーザー通貨数表示テキスト</summary>
    public Text NowUserStoneText;

    /// <summary>重複発動回数</summary>
    public static int ExScenarioBtn_Life = 0;
    /// <summary>エクストラボタンを消す残りの数値</summary>
    public static int ExScenarioBtn_HP = 0;
    /// <summary>所持ストーン</summary>
    static int Stone;
    /// <summary>選択肢id</summary>
    static string choice_id;
    /// <summary>ジャンプ先の本編シナリオID</summary>
    static string jump_ex_scenario_id;
    /// <summary>タイトル</summary>
    static string title;
    /// <summary>説明文</summary>
    static string descirption;
    /// <summary>スチル</summary>
    static bool Still_Flg;

    /// <summary>ユーザーが購入済みかを判定する</summary>
    bool User_Purchased;

    // リソースファイルの格納先情報格納用
    string FilePath = string.Empty;
    /// <summary>
    /// These three paths are rewritten for each resource entry in CallBackChaptersAPI and only hold
    /// that entry's values during its pass of the loop.
    /// </summary>
    string MetaDataFileName = string.Empty;
    string MetaDataFilePath = string.Empty;

    /// <summary>背景ダウンロード許可フラグ</summary>
    bool DL_BackGround_Flg;
    /// <summary>背景ダウンロード総数</summary>
    int DL_Resource_backgorund_Cnt;
    /// <summary>背景ダウンロード完了数</summary>
    int DL_Fin_Resource_backgorund_Cnt;

    /// <summary>立ち絵ダウンロード許可フラグ</summary>
    bool DL_Portrait_Flg;
    /// <summary>立ち絵ダウンロード総数</summary>
    int DL_Resource_portrait_Cnt;
    /// <summary>立ち絵ダウンロード完了数</summary>
    int DL_Fin_Resource_portrait_Cnt;

    #endregion

    #region Unity_Method

    // Use this for initialization
    void Awake()
    {
        // Keeping the object inactive from Awake means Start runs only when it is first shown, so
        // SetExScenario must already have set the static title, description and stone count that
        // Start copies.
        if (gameObject.activeSelf) { gameObject.SetActive(false); }
    }

    // Use this for initialization
    void Start()
    {
        // エクストラボタン入れ替え
        PurChaseContentObj.transform.Find("TextBox/TitleText").GetComponent<Text>().text = GameData.UnEscape(title);
        PurChaseContentObj.transform.Find("TextBox/DescriText").GetComponent<Text>().text = GameData.UnEscape(descirption);
        // Only the StillPurchaseBtn label is filled here; OnClickAccruePopupBtn later fills
        // whichever of the two purchase labels matches Still_Flg.
        PurChaseContentObj.transform.Find("StillPurchaseBtn/StoneCntText").GetComponent<Text>().text = Stone.ToString();
    }

    #endregion

    #region SetPopup
    /// <summary>
    /// アクルポップアップを開く
    /// <para>JSONObject json 通信データ</para>
    /// </summary>
    public void SetExScenario(JSONObject json)
    {
        //ユーザーデータ取得API
        GetUserItems();

        //重複発動回数セット可能値
        ExScenarioBtn_Life = 20;
        //選択肢id格納
        choice_id = json["id"].str;
        //タイトル取得
        title = json["jump_scenario_title"].str;
        //説明文取得
        descirption = json["jump_scenario_description"].str;
        //必要ストーン数取得
        Stone = (int)json["require_stone_count"].n;
        //遷移先本編シナリオID取得
        jump_ex_scenario_id = json["jump_scenario_id"].str;
        //スチルフラグ
        Still_Flg = json["has_still"].b;

        // GetUserItems only sends the request, so the popup opens before the balance arrives, and
        // NowUserStoneText changes when CallBackUserItemAPI runs. The cast on require_stone_count
        // drops any fraction, so 30.0 becomes 30. The Life value of 20 is what OnClickCloseBtn
        // later loads into ExScenarioBtn_HP.
        AccruePopup.SetActive(true);
        DescriPopup.SetActive(false);

        //アクルアニメーション実行
        Animation();
    }

    // Exシナリオボタン非表示
    public void NoActiveExScenarioBtn()
    {
        // Each call removes one point, and the button hides once the count reaches zero or below.
        // After OnClickCloseBtn loads 20, the twentieth call takes it from 1 to 0 and hides it.
        // When the count is already 0, one call is enough, which GameStartCheck relies on. Hiding
        // also clears NovelDataManager.ExScenario_Btn.
        ExScenarioBtn_HP--;
        if (ExScenarioBtn_HP <= 0)
        {
            ExScenarioBtnObj.SetActive(false);
            NovelDataManager.ExScenario_Btn = false;
        }
    }

    // Exシナリオボタン表示
    public void ActiveExScenarioBtn()
    {
        // Only the object is shown here; OnClickCloseBtn sets the countdown and the ExScenario_Btn
        // flag.
        ExScenarioBtnObj.SetActive(true);
    }

    // アニメーション振り分け
    void Animation()
    {
        //ポップアップ表示Anim
        iTween.ScaleFrom(AccruePopup, iTween.Hash("x", 0.75f, "y", 0.75f,
                                                        "time", 0.5f, "easeType", iTween.EaseType.easeOutBack));
    }
    #endregion

    #region Method

    // ゲーム開始チェック
    void GameStartCheck()
    {
        // The background and portrait paths each call this whenever their part finishes, so only
        // the call that finds both flags true goes on. Setting HP to 0 and then decrementing makes
        // it -1, so the button is hidden however much countdown was left. The jump ID, a line
        // count of 0 and the ExScenario flag are all stored before the novel page is opened.
        if (DL_Portrait_Flg && DL_BackGround_Flg)
        {
            // エクストラシナリオボタン変数初期値
            ExScenarioBtn_HP = 0;

            // エクストラシナリオボタン非表示処理
            NoActiveExScenarioBtn();

            // ジャンプ先本編シナリオID格納
            NovelDataManager.ExScenario_ID = jump_ex_scenario_id;
            // 行数リセット
            NovelDataManager.ExScenario_Line_Cnt = 0;
            // エクシナリオフラグ設定
            NovelDataManager.ExScenario = true;

            // 本編遷移処理
            GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>().CallMainCanvasPrefab(MainCanvasCtr.MainPage.NovelPage, true);
        }
    }

    // ファイル格納
    void MetaTextSave(string path, string text)
    {
        // CreateText creates or empties the file, and WriteAllText then replaces its content, so
        // the file holds exactly the given updated_at string. Neither call creates missing
        // folders, so the meta directory must already exist.
        StreamWriter sw = File.CreateText(path);
        sw.Close();
        File.WriteAllText(path, text);
        sw.Close();
    }

    // パスが格納先ディレクトリ内か判定
    private static bool IsUnderFolder(string baseDir, string path)
    {
        // The trailing separator keeps sibling names from passing as children. With base
        // .../background the root is .../background/, so .../background/a.png passes, while
        // .../background2/a.png and an ID such as ../x that resolves outside both fail.
        string root = Path.GetFullPath(baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        // Ordinal comparison, so the match is case-sensitive.
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    // ファイル読込
    string MetaTextRead(string path)
    {
        string str = string.Empty;

        FileInfo fi = new FileInfo(path);
        // The whole file is read as UTF-8. The caller reaches this only after File.Exists on the
        // path, and a missing file would throw from OpenRead.
        using (StreamReader sr = new StreamReader(fi.OpenRead(), System.Text.Encoding.UTF8))
        {
            str = sr.ReadToEnd();
            sr.Close();
        }
        return str;
    }
    #endregion

    #region ClickMethod
    /// <summary>
    /// アクルポップアップ説明文ボタン
    /// <para>課金オブジェクトまたは本編オブジェクトの開放</para>
    /// </summary>
    public void OnClickAccruePopupBtn()
    {
        AccruePopup.SetActive(false);
        // The choice popup is swapped for the description popup before either content panel is
        // chosen.
        DescriPopup.SetActive(true);

        //選択肢IDが存在するIDかをチェック
        User_Purchased = false;
        // A choice counts as bought when its ID appears anywhere in GameData.User_choice_ID; a
        // duplicate entry just sets the flag again.
        foreach (string dataID in GameData.User_choice_ID)
        {
            // エクストラシナリオIDが存在しているか
            if (dataID == choice_id)
            {
                User_Purchased = true;
            }
        }

        // 開放処理
        if (User_Purchased)
        {
            // An owned choice shows ContentObj, whose read button goes straight to OnClickReadBtn
            // without paying.
            ContentObj.SetActive(true);
            PurChaseContentObj.SetActive(false);
        }
        else
        {
            // エクストラボタン入れ替え
            PurChaseContentObj.transform.Find("TextBox/TitleText").GetComponent<Text>().text = GameData.UnEscape(title);
            PurChaseContentObj.transform.Find("TextBox/DescriText").GetComponent<Text>().text = GameData.UnEscape(descirption);

            // Still_Flg decides which of the two purchase buttons is visible, and the price goes
            // on that button's StoneCntText, so only one price label is shown.
            if (Still_Flg)
            {
                PurChaseContentObj.transform.Find("StillPurchaseBtn").gameObject.SetActive(true);
                PurChaseContentObj.transform.Find("PurchaseBtn").gameObject.SetActive(false);
                PurChaseContentObj.transform.Find("StillPurchaseBtn/StoneCntText").GetComponent<Text>().text = Stone.ToString();
            }
            else
            {
                PurChaseContentObj.transform.Find("StillPurchaseBtn").gameObject.SetActive(false);
                PurChaseContentObj.transform.Find("PurchaseBtn").gameObject.SetActive(true);
                PurChaseContentObj.transform.Find("PurchaseBtn/StoneCntText").GetComponent<Text>().text = Stone.ToString();
            }
            
            ContentObj.SetActive(false);
            PurChaseContentObj.SetActive(true);
        }
    }
    /// <summary>
    /// アクルポップアップ購入ボタン
    /// <para>ユーザーが持っているストーンで処理を分岐</para>
    /// </summary>
    public void OnClickPurchaseBtn()
    {
        //ユーザーの所持ストーン数算出
        int StoneCnt = GameData.Honey_Stone - Stone;

        // 個数が足りていたら
        if (StoneCnt >= 0)
        {
            //ストーン減らすpost
            PostStone();
        }
        else
        {
            // StoneCnt is the balance left after paying, so a negative value is the shortfall, and
            // the smallest pack that covers it is chosen. Example: holding 5 stones at a price of
            // 30 gives -25, a shortfall of 25, which falls in 21 to 40 and picks honey_stone_40.
            // Any shortfall above 100 picks honey_stone_250, even one larger than 250.
            // GameData.Honey_Stone holds the value from the last user-items response that arrived.
            SubShopCtr.BuyItemType = SubShopCtr.ItemType.Honey_Stone;

            // 購入不足分ストーンで区別
            if (-StoneCnt <= 20)
            {
                SubShopCtr.Product_ID = "honey_stone_20";
            }
            else if (-StoneCnt > 20 && -StoneCnt <= 40)
            {
                SubShopCtr.Product_ID = "honey_stone_40";
            }
            else if (-StoneCnt > 40 && -StoneCnt <= 100)
            {
                SubShopCtr.Product_ID = "honey_stone_100";
            }
            else
            {
                SubShopCtr.Product_ID = "honey_stone_250";
            }

            // 課金ショップを表示する
            GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>().CallSubCanvasPrefab(SubCanvasCtr.SubPopup.SubShop);
        }
    }
    /// <summary>
    /// アクルポップアップとみまうでるボタン
    /// <para>非表示にする</para>
    /// </summary>
    public void OnClickCloseBtn()
    {
        // Closing hides both popups and both panels, then shows the in-story button so the popup
        // can be reopened through OnClickExScenarioBtn.
        AccruePopup.SetActive(false);
        DescriPopup.SetActive(false);
        PurChaseContentObj.SetActive(false);
        ContentObj.SetActive(false);
        // エクストラシナリオボタン表示処理
        ActiveExScenarioBtn();
        // The countdown restarts at ExScenarioBtn_Life, which is 20 after SetExScenario, so the
        // button hides after that many NoActiveExScenarioBtn calls.
        ExScenarioBtn_HP = ExScenarioBtn_Life;
        NovelDataManager.ExScenario_Btn = true;
    }
    /// <summary>
    /// よむボタン（開放条件満たしている）
    /// <para>ストーリー進行情報を更新</para>
    /// </summary>
    public void OnClickReadBtn()
    {
        // Both the read button and CallBackItemUseAPI (after a stone use returns data) reach this,
        // so reading and paying share the same progress, resource and start chain.
        PostScenarioProgress();
    }
    /// <summary>
    /// 本編にいるダイアログの呼び出し
    /// <para>開放条件満たしたらすぐ開放できるように、またダイアログを開く</para>
    /// </summary>
    public void OnClickExScenarioBtn()
    {
        //ユーザーデータ取得API
        GetUserItems();

        //重複防止
        AccruePopup.SetActive(true);
        // The popup reopens with the static choice data from the last SetExScenario, and the
        // balance is fetched again so a purchase made in the shop shows up.
        DescriPopup.SetActive(false);

        //アクルアニメーション実行
        Animation();
    }
    /// <summary>
    /// ショップ画面呼び出し
    /// </summary>
    public void OnClickShopBtn()
    {
        // ショップを表示する
        GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>().CallSubCanvasPrefab(SubCanvasCtr.SubPopup.Shop);
    }
    #endregion

    #region API

    // ユーザー通貨情報取得API
    public void GetUserItems()
    {
        //UnityWebRequest作成
        GameObject GetUsersAPi = new GameObject("Users_API");
        // Each call makes a new GameObject carrying its own ServerRequestCtr. The callback is
        // subscribed before SetServerRequest, so the response is routed to CallBackUserItemAPI.
        ServerRequestCtr GetUsersAPI = GetUsersAPi.AddComponent<ServerRequestCtr>();

        //通信先サーバーAPI指定（delegateでコールバック処理）
        GetUsersAPI.ApiCallback += CallBackUserItemAPI;

        WWWForm MyForm = new WWWForm();
        GetUsersAPI.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.users_self_items, MyForm, GameData.Access_Token);
    }
    // シナリオ進行ステータス更新API
    void PostScenarioProgress()
    {
        //UnityWebRequest作成
        GameObject ChaptersUsrApi = new GameObject("User_FinishChapter_API");
        ServerRequestCtr ChaptersUsrAPI = ChaptersUsrApi.AddComponent<ServerRequestCtr>();

        //通信先サーバーAPI指定（delegateでコールバック処理）
        ChaptersUsrAPI.ApiCallback += CallBackScenarioProgresAPI;

        //送信するフォームを作成
        WWWForm MyForm = new WWWForm();
        // The progress post sends the choice ID, the current novel line count and finished as the
        // text false, with the current chapter ID appended to the endpoint path, e.g. /12 for
        // chapter 12.
        MyForm.AddField("choice_id", choice_id);
        MyForm.AddField("line_number", NovelDataManager.Line_Cnt);
        MyForm.AddField("finished", "false");
        ChaptersUsrAPI.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_chapters, MyForm, GameData.Access_Token, "/" + NovelDataManager.Chapter_ID);
    }
    /// <summary>
    /// ユーザーのストーン減らすAPI
    /// <para>消費アイテムAPIにて通信処理処理</para>
    /// </summary>
    void PostStone()
    {
        //UnityWebRequest作成
        GameObject ItemUseApi = new GameObject("Item_Use_API");
        ServerRequestCtr ItemUseAPI = ItemUseApi.AddComponent<ServerRequestCtr>();

        //通信先サーバーAPI指定（delegateでコールバック処理）
        ItemUseAPI.ApiCallback += CallBackItemUseAPI;

        //送信するフォームを作成
        WWWForm MyForm = new WWWForm();
        // The amount used is the full price held in Stone, posted to the items endpoint with
        // /honey_stone appended.
        MyForm.AddField("count", Stone);
        ItemUseAPI.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_items, MyForm, GameData.Access_Token, "/honey_stone");
    }
    // リソース情報取得API
    void GetResourceAPI()
    {
        //UnityWebRequest作成
        GameObject ChaptersApi = new GameObject("Chapter_Resources_API");
        ServerRequestCtr ChaptersAPI = ChaptersApi.AddComponent<ServerRequestCtr>();

        //通信先サーバーAPI指定（delegateでコールバック処理）
        ChaptersAPI.ApiCallback += CallBackChaptersAPI;

        WWWForm MyForm = new WWWForm();
        // The resource list is requested for the jump target's chapter, not the current one, by
        // appending /{jump id}/resources to the chapters endpoint.
        ChaptersAPI.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.chapters, MyForm, GameData.Access_Token, "/" + jump_ex_scenario_id + "/resources", true);
    }
    #endregion

    #region Callback

    // ユーザー通貨情報取得API
    void CallBackUserItemAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        // データが存在していたら
        if (json != null)
        {
            // ストーン所持数格納
            GameData.Honey_Stone = (int)json["data"]["user"]["honey_stone"]["total_count"].n; // JSONObjectをcastで変換

            // チケット所持数格納
            GameData.Honey_Ticket = (int)json["data"]["user"]["ticket"]["total_count"].n; // JSONObjectをcastで変換

            // A null response leaves the stored counts and the label unchanged. Otherwise both
            // balances are cast from JSON numbers, dropping any fraction.
            NowUserStoneText.text = GameData.Honey_Stone.ToString();
        }
    }
    // シナリオ進行ステータス更新API
    void CallBackScenarioProgresAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        // データが存在していたら
        if (json != null)
        {
            // リソース情報取得API
            GetResourceAPI();
        }
    }
    /// <summary>
    /// ユーザーのストーン減らすAPIコールバック
    /// <para>消費アイテムAPIにて通信処理処理</para>
    /// </summary>
    void CallBackItemUseAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        // データが存在していたら
        if (json != null)
        {
            // シナリオ進行ステータス更新API
            OnClickReadBtn();
        }
    }
    /// <summary>
    /// リソース情報取得APIコールバック
    /// </summary>
    void CallBackChaptersAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        // データが存在していたら
        if (json != null)
        {
            // ダウンロードリソースデータ格納用JSON
            JSONObject BackGroundRes_json = null;
            JSONObject PortraitRes_json = null;
            // DLコントローラー格納用
            GameObject DLCtrl = null;
            // A new sync counts from zero, whatever an earlier one on this page left.
            DL_Fin_Resource_backgorund_Cnt = DL_Fin_Resource_portrait_Cnt = 0;
            // Both flags start false before either loop. A background list whose entries are all
            // skipped or up to date completes inside its own loop and calls GameStartCheck before
            // portraits are looked at, and the false portrait flag makes that call wait.
            DL_BackGround_Flg = DL_Portrait_Flg = false;



            // 背景リソースが存在すれば配列格納
            if (json["data"]["backgrounds"] != null) { BackGroundRes_json = json["data"]["backgrounds"]; DL_Resource_backgorund_Cnt = BackGroundRes_json.Count; }
            // 立ち絵リソースが存在すれば配列格納
            if (json["data"]["portraits"] != null) { PortraitRes_json = json["data"]["portraits"]; DL_Resource_portrait_Cnt = PortraitRes_json.Count; }



            //----- 背景のダウンロードチェック -----
            if (BackGroundRes_json != null)
            {
                // 背景リソース数が0以外
                if (BackGroundRes_json.Count != 0)
                {

                    // Every counted entry must report exactly one completion, or the totals never
                    // match. An entry whose id is null has nothing to download and counts as done.
                    foreach (JSONObject res in BackGroundRes_json.list)
                    {
                        // IDが存在していたら
                        if (!res["id"].IsNull)
                        {

                            // 格納先ディレクトリ名格納
                            FilePath = Application.persistentDataPath + "/resource/texture/adventure/background/" + res["id"].str;

                            // メタデータテキスト生成用のファイル名加工（リソース格納先以外なのでテキストがダウンロードされるのを防止）
                            MetaDataFileName = res["id"].str.Replace(".", "_") + ".txt";
                            // メタデータテキスト格納先ディレクトリ名格納
                            MetaDataFilePath = Application.persistentDataPath + "/resource/texture/adventure/background/meta/" + MetaDataFileName;

                            // 格納先ディレクトリ外を指すIDは処理済みとして扱う
                            if (!IsUnderFolder(Application.persistentDataPath + "/resource/texture/adventure/background", FilePath)
                                || !IsUnderFolder(Application.persistentDataPath + "/resource/texture/adventure/background/meta", MetaDataFilePath))
                            {
                                // Reporting a skipped entry as finished keeps the count in step.
                                // With 3 entries, one of them outside the folder, the other two
                                // still bring the finished count to 3; without this call the
                                // totals would never match.
                                CallBackBackGroundResourceAPI(TextureRequestCtr.TextureType.BackGround, string.Empty);
                                continue;
                            }




                            // リソース格納先に画像がなかった場合
                            if (!File.Exists(FilePath))
                            {
                                // An existing controller is reused; one is made only when none is
                                // in the scene.
                                DLCtrl = GameObject.Find("Download_BackGround");
                                if (DLCtrl == null)
                                {
                                    // DLコントローラーがまだシーン内になければ生成
                                    DLCtrl = new GameObject("Download_BackGround");
                                }

                                // メタデータ格納
                                MetaTextSave(MetaDataFilePath, res["updated_at"].str);


                                // 背景画像取得API
                                GameObject CMS_Img_Src_API = new GameObject(res["id"].str);
                                // Only downloads started in this branch are parented under
                                // Download_BackGround; passing false keeps the child's local
                                // transform values rather than its world position.
                                CMS_Img_Src_API.transform.SetParent(DLCtrl.transform, false);

                                TextureRequestCtr CMSScenarioAPI = CMS_Img_Src_API.AddComponent<TextureRequestCtr>();
                                CMSScenarioAPI.TextureDL_Callback += CallBackBackGroundResourceAPI;
                                // The meta file is written before the image arrives. A later sync
                                // still re-downloads a missing image, because File.Exists on the
                                // image is checked before the meta file. The callback adds one to
                                // the finished count when TextureRequestCtr invokes it.
                                CMSScenarioAPI.SetTextureRequest(TextureRequestCtr.TextureType.BackGround, res["resource_url"].str, res["id"].str, true);

                            }
                            // 画像はあったけどメタデータの保存場所がなかった場合
                            else if (!File.Exists(MetaDataFilePath))
                            {
                                // 警告：古いリソースを削除してます
                                File.Delete(FilePath);
                                // メタデータ格納
                                MetaTextSave(MetaDataFilePath, res["updated_at"].str);


                                // 背景画像取得API
                                GameObject CMS_Img_Src_API = new GameObject(res["id"].str);
                                TextureRequestCtr CMSScenarioAPI = CMS_Img_Src_API.AddComponent<TextureRequestCtr>();
                                CMSScenarioAPI.TextureDL_Callback += CallBackBackGroundResourceAPI;
                                // An image with no meta file has no known updated_at, so it is
                                // deleted and downloaded again, with the server value recorded
                                // first.
                                CMSScenarioAPI.SetTextureRequest(TextureRequestCtr.TextureType.BackGround, res["resource_url"].str, res["id"].str, true);
                            }
                            else
                            {
                                // The stored text is compared as an exact string with the server's
                                // updated_at. Any difference, including whitespace, deletes the
                                // image and downloads it again, while a match counts as finished
                                // at once.
                                string ResourceMetaData_text = MetaTextRead(MetaDataFilePath);
                                // サーバーにあるリソースのupdated_atと一致してなかったら（サーバーに新画像が存在する）
                                if (ResourceMetaData_text != res["updated_at"].str)
                                {
                                    // 警告：古いリソースを削除してます
                                    File.Delete(FilePath);
                                    // メタデータ格納
                                    MetaTextSave(MetaDataFilePath, res["updated_at"].str);


                                    // 背景画像取得API
                                    GameObject CMS_Img_Src_API = new GameObject(res["id"].str);
                                    TextureRequestCtr CMSScenarioAPI = CMS_Img_Src_API.AddComponent<TextureRequestCtr>();
                                    CMSScenarioAPI.TextureDL_Callback += CallBackBackGroundResourceAPI;
                                    CMSScenarioAPI.SetTextureRequest(TextureRequestCtr.TextureType.BackGround, res["resource_url"].str, res["id"].str, true);
                                }
                                // リソース格納先に画像が格納されていたら
                                else
                                {
                                    CallBackBackGroundResourceAPI(TextureRequestCtr.TextureType.BackGround, string.Empty);
                                }
                            }

                        }
                        else
                        {
                            CallBackBackGroundResourceAPI(TextureRequestCtr.TextureType.BackGround, string.Empty);
                        }
                    }

                }
                else
                {
                    // With an empty list no texture callback ever runs, so the flag is set
                    // directly and GameStartCheck is called in case the other part is already
                    // done.
                    DL_BackGround_Flg = true;
                    Debug.Log("背景リソースなし");
                    //背景リソース終了
                    GameStartCheck();
                }
            }
            else
            {
                // A response without a backgrounds key is handled the same as an empty list.
                DL_BackGround_Flg = true;
                Debug.Log("背景リソースなし");
                //背景リソース終了
                GameStartCheck();
            }

            //----- 立ち絵のダウンロードチェック -----
            if (PortraitRes_json != null)
            {
                // 立ち絵リソース数が0以外
                if (PortraitRes_json.Count != 0)
                {

                    // Portraits repeat the background checks with their own folder,
                    // Download_Portrait parent, counters and flag, so each entry must likewise
                    // report exactly one completion to CallBackPortraitResourceAPI.
                    foreach (JSONObject res in PortraitRes_json.list)
                    {
                        // IDが存在していたら
                        if (!res["id"].IsNull)
                        {

                            // 格納先ディレクトリ名格納
                            FilePath = Application.persistentDataPath + "/resource/texture/adventure/portrait/" + res["id"].str;

                            // メタデータテキスト生成用のファイル名加工（リソース格納先以外なのでテキストがダウンロードされるのを防止）
                            MetaDataFileName = res["id"].str.Replace(".", "_") + ".txt";
                            // メタデータテキスト格納先ディレクトリ名格納
                            MetaDataFilePath = Application.persistentDataPath + "/resource/texture/adventure/portrait/meta/" + MetaDataFileName;

                            // 格納先ディレクトリ外を指すIDは処理済みとして扱う
                            if (!IsUnderFolder(Application.persistentDataPath + "/resource/texture/adventure/portrait", FilePath)
                                || !IsUnderFolder(Application.persistentDataPath + "/resource/texture/adventure/portrait/meta", MetaDataFilePath))
                            {
                                // As with backgrounds, an ID resolving outside the portrait
                                // folders counts as finished so the total can still be reached.
                                CallBackPortraitResourceAPI(TextureRequestCtr.TextureType.Portrait, string.Empty);
                                continue;
                            }


                            // リソース格納先に画像がなかった場合
                            if (!File.Exists(FilePath))
                            {

                                // This follows the same rules as the background branch.
                                DLCtrl = GameObject.Find("Download_Portrait");
                                if (DLCtrl == null)
                                {
                                    // DLコントローラーがまだシーン内になければ生成
                                    DLCtrl = new GameObject("Download_Portrait");
                                }

                                // メタデータ格納
                                MetaTextSave(MetaDataFilePath, res["updated_at"].str);

                                // 立ち絵画像取得API
                                GameObject CMS_Img_Src_API = new GameObject(res["id"].str);
                                CMS_Img_Src_API.transform.SetParent(DLCtrl.transform, false);

                                TextureRequestCtr CMSScenarioAPI = CMS_Img_Src_API.AddComponent<TextureRequestCtr>();
                                CMSScenarioAPI.TextureDL_Callback += CallBackPortraitResourceAPI;
                                CMSScenarioAPI.SetTextureRequest(TextureRequestCtr.TextureType.Portrait, res["resource_url"].str, res["id"].str, true);
                            }
                            // 画像はあったけどメタデータの保存場所がなかった場合
                            else if (!File.Exists(MetaDataFilePath))
                            {
                                // 警告：古いリソースを削除してます
                                File.Delete(FilePath);
                                // メタデータ格納
                                MetaTextSave(MetaDataFilePath, res["updated_at"].str);


                                // 立ち絵像取得API
                                GameObject CMS_Img_Src_API = new GameObject(res["id"].str);
                                TextureRequestCtr CMSScenarioAPI = CMS_Img_Src_API.AddComponent<TextureRequestCtr>();
                                CMSScenarioAPI.TextureDL_Callback += CallBackPortraitResourceAPI;
                                CMSScenarioAPI.SetTextureRequest(TextureRequestCtr.TextureType.Portrait, res["resource_url"].str, res["id"].str, true);
                            }
                            else
                            {
                                string ResourceMetaData_text = MetaTextRead(MetaDataFilePath);
                                // サーバーにあるリソースのupdated_atと一致してなかったら（サーバーに新画像が存在する）
                                if (ResourceMetaData_text != res["updated_at"].str)
                                {
                                    // 警告：古いリソースを削除してます
                                    File.Delete(FilePath);
                                    // メタデータ格納
                                    MetaTextSave(MetaDataFilePath, res["updated_at"].str);


                                    // 立ち絵像取得API
                                    GameObject CMS_Img_Src_API = new GameObject(res["id"].str);
                                    TextureRequestCtr CMSScenarioAPI = CMS_Img_Src_API.AddComponent<TextureRequestCtr>();
                                    CMSScenarioAPI.TextureDL_Callback += CallBackPortraitResourceAPI;
                                    CMSScenarioAPI.SetTextureRequest(TextureRequestCtr.TextureType.Portrait, res["resource_url"].str, res["id"].str, true);
                                }
                                // リソース格納先に画像が格納されていたら
                                else
                                {
                                    CallBackPortraitResourceAPI(TextureRequestCtr.TextureType.Portrait, string.Empty);
                                }
                            }
                        }
                        else
                        {
                            CallBackPortraitResourceAPI(TextureRequestCtr.TextureType.Portrait, string.Empty);
                        }
                    }

                }
                else
                {
                    // With no portraits, this call opens the novel page if the background flag is
                    // already true; otherwise the last background callback does it.
                    DL_Portrait_Flg = true;
                    Debug.Log("立ち絵リソースなし");
                    //立ち絵リソース終了
                    GameStartCheck();
                }
            }
            else
            {
                DL_Portrait_Flg = true;
                Debug.Log("立ち絵リソースなし");
                //立ち絵リソース終了
                GameStartCheck();
            }
        }
    }

    // 画像取得チェック
    void CallBackBackGroundResourceAPI(TextureRequestCtr.TextureType type, string path)
    {
        // This is incremented once for each entry, whether it was downloaded or skipped. Each
        // resource fetch resets it before counting.
        DL_Fin_Resource_backgorund_Cnt++;
        // 取得数と総数が一致していたら
        if (DL_Resource_backgorund_Cnt == DL_Fin_Resource_backgorund_Cnt)
        {
            // The check is equality, so exactly the call that brings the count to the total sets
            // the flag. With a total of 3, the third call starts the game check, and any later
            // call makes 4, which never matches again.
            DL_BackGround_Flg = true;

            Debug.Log("背景画像完了");

            //背景リソースダウンロード終了
            GameStartCheck();
        }
    }

    // 画像取得チェック
    void CallBackPortraitResourceAPI(TextureRequestCtr.TextureType type, string path)
    {
        // Counted the same way as backgrounds: one increment per portrait entry, whether
        // downloaded, already current or skipped, reset to 0 at the start of each resource fetch.
        DL_Fin_Resource_portrait_Cnt++;

        // 取得数と総数が一致していたら
        if (DL_Resource_portrait_Cnt == DL_Fin_Resource_portrait_Cnt)
        {
            DL_Portrait_Flg = true;

            Debug.Log("立ち絵画像完了");

            //立ち絵リソースダウンロード終了
            GameStartCheck();
        }
    }


    #endregion

}
