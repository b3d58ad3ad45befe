/*
 * Fills a help screen from the server's support list. Start hides the back button, shows the
 * loading overlay and sends a GET request. The callback clones TempleteObj once per support entry,
 * naming each clone by the entry's id, then destroys the template and hides the overlay. Pressing
 * an entry copies its title, finds the description whose id equals the clone's name, and plays the
 * "More_Help_Go" animation. The back button plays "More_Help_Back".
 */
using UnityEngine;
using UnityEngine.UI;

public class Help_textCtr : MonoBehaviour {
    #region Save Variable
    // ゲームオブジェクト取得 
    public GameObject MoreHelp;
    /// <summary>
    /// Shown only while the detail view is open.
    /// </summary>
    public GameObject BackBtnObj;
    /// <summary>
    /// Inactive template that is cloned per entry. It is destroyed when the response has data,
    /// whether or not the list is empty.
    /// </summary>
    public GameObject TempleteObj;
    /// <summary>
    /// Clones are parented here with worldPositionStays set to false, so they keep their local
    /// layout.
    /// </summary>
    public Transform ContentTrans;
    /// <summary>
    /// Receives the unescaped description of the selected entry.
    /// </summary>
    public Text MoreHelpDescriText;
    // 接続キャンバスのコントローラー
    private static ConnectingCanvasCtr Conect_Ctr;
    /// <summary>
    /// Support list from the last response. It stays null until a response with at least one entry
    /// arrives, and HelpDescriSet loops over it.
    /// </summary>
    private JSONObject Help_JSON;
    #endregion Save Variable

    #region BaseFunction

    /// <summary>
    /// 親クラスで行われている生成時の処理
    /// </summary>
    void Awake() {
        // The reference is static, so it is looked up only for the first instance and then shared
        // by all later ones.
        if(Conect_Ctr == null) {
            // 接続キャンパスのコントローラー取得
            Conect_Ctr = GameObject.Find("ConnectingCanvas").GetComponent<ConnectingCanvasCtr>();
        }
    }

    /// <summary>
    /// 親クラスで行われているスタートの処理
    /// </summary>
    void Start () {
        // Hidden before the list loads, so the detail view cannot be left before it opens.
        if (BackBtnObj.activeSelf) {
            // 非表示
            BackBtnObj.SetActive(false);
        }

        // ローディング表示
        Conect_Ctr.ActiveCreateing(true);

        // The overlay shown above is hidden again only in CallBackHelpAPI.
        HelpContentGet();
	}
    #endregion BaseFunction

    #region CustomFunction
    /// <summary>
    /// id情報から説明の文字列を取得
    /// </summary>
    /// <param name="id">タイトルのid</param>
    private void HelpDescriSet(string id) {
        // id情報と同じ物を探し文字列を詰める
        foreach (JSONObject obj in Help_JSON.list) {
            // No break follows a match, so if several entries share an id, the last one's
            // description is shown.
            if (id == obj["id"].str) {
                // 文字列を詰める
                MoreHelpDescriText.text = GameData.UnEscape(obj["description"].str);
            }
        }
    }

    #endregion CustomFunction

    #region Button
    /// <summary>
    /// The pressed clone's name is the support id given at creation, so it serves as the key for
    /// the description lookup.
    /// </summary>
    public void OnClickMoreReadBtn(GameObject obj) {
        // 取得したオブジェクト情報のタイトルを取得
        string title = obj.transform.Find("TitleText").GetComponent<Text>().text;
        // 取得したタイトルを遷移先のオブジェクトに反映
        MoreHelp.transform.Find("TitleBox/TitleText").GetComponent<Text>().text = title;
        // 文字列検索
        HelpDescriSet(obj.name);

        // 戻るボタンの表示
        BackBtnObj.SetActive(true);

        // アニメーション名
        string MoreHelp_Name = "More_Help_Go";

        // 指定のアニメーションを実施
        MoreHelp.GetComponent<Animation>().Play(MoreHelp_Name);
    }

    /// <summary>
    /// 戻るボタンの処理
    /// </summary>
    public void OnClickBackBtn() {
        // 戻るボタンの非表示
        BackBtnObj.SetActive(false);

        // アニメーション名
        string MoreHelp_Name = "More_Help_Back";

        // 指定のアニメーションを実施
        MoreHelp.GetComponent<Animation>().Play(MoreHelp_Name);
    }

    /// <summary>
    /// Leaves the help screen by asking MainCanvasCtr to build the MyPage prefab.
    /// </summary>
    public void OnClickHomeBtn() {
        // マイページに遷移
        GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>().CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, false);
    }
    #endregion

    #region API
    /// <summary>
    /// 特定商取引法などのお客様サポートページをサーバから取得
    /// </summary>
    private void HelpContentGet() {
        // FAQ サーバー情報作成
        GameObject FAQ_Obj = new GameObject("Help_API");
        // A fresh GameObject hosts the request component for this single call.
        ServerRequestCtr FAQ_Server = FAQ_Obj.AddComponent<ServerRequestCtr>();
        // APIから情報が取れたら
        FAQ_Server.ApiCallback += CallBackHelpAPI;

        // Empty form, since the request is a GET with no body fields.
        WWWForm post = new WWWForm();

        // Sent with the stored access token. The completion callback was subscribed before the
        // call.
        FAQ_Server.SetServerRequest(
            ServerRequestCtr.RequestType.Get,
            ServerRequestCtr.Api.supports,
            post,
            GameData.Access_Token,
            string.Empty,
            true
            );
    }
    #endregion API

    #region CallbackUI
    /// <summary>
    /// If json is null, no items are made and the template is kept, but the overlay is still hidden
    /// below.
    /// </summary>
    private void CallBackHelpAPI(ServerRequestCtr.Api api,JSONObject json) {
        // Jsonデータが存在する場合
        if (json != null) {
            // Jsonのサポート情報が0件じゃないなら
            if (json["data"]["supports"].Count != 0) {
                // Saved for later id lookups before the clones are built.
                Help_JSON = json["data"]["supports"];
                // サポート情報分だけオブジェクトを作り中身を詰める
                foreach (JSONObject support in json["data"]["supports"].list) {
                    // テンプレートを複製する
                    GameObject saveObj = Instantiate(TempleteObj);
                    // 生成したオブジェクトをScrollViewのContentに追加
                    saveObj.transform.SetParent(ContentTrans, false);
                    // The id becomes the object name, which OnClickMoreReadBtn later passes to
                    // HelpDescriSet.
                    saveObj.name = support["id"].str;
                    // Titles are unescaped with GameData.UnEscape, the same way as descriptions.
                    saveObj.transform.Find("TitleText").GetComponent<Text>().text = GameData.UnEscape(support["name"].str);
                    // 表示
                    saveObj.SetActive(true);
                }
                // テンプレ破棄
                Destroy(TempleteObj); 
            }
            // サポートコンテンツが空なら
            else {
                // テンプレ破棄
                Destroy(TempleteObj);
            }
        }

        // ローディング非表示
        Conect_Ctr.ActiveCreateing(false);
    }
    #endregion CallbackUI
}
