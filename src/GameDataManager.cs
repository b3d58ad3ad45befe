using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
#if UNITY_ANDROID &&　UNITY_ANDROID_API
using UnityEngine.Android;
#endif
using Firebase.Messaging;

/// <summary>
/// ゲームデータ関連を管理
/// </summary>
public class GameDataManager : MonoBehaviour
{
    private bool DebugMode;
    private bool force_update_flg = false;

    private MainCanvasCtr Main_Canvas_Ctr;
    private SubCanvasCtr Sub_Canvas_Ctr;
    private MessageCanvasCtr Message_Canvas_Ctr;

    /// <summary>
    /// シーン名
    /// </summary>
    enum SceneName
    {
        // Main
        GameDataManager,
        ViewScene,

        // Sub
        Debug,
    }

    private void Awake()
    {
        // DebugMode判定
        DebugMode = TelravelManager.CurrentDebugMode;
    }

    private void Start()
    {
        // プッシュ通知のイベントを取得
        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;

        // 各シーンを読み込む
        foreach (var scene in System.Enum.GetValues(typeof(SceneName)))
        {
            // すでにロード済みの場合はスキップ
            if (SceneManager.GetActiveScene().name == scene.ToString()) continue;

            if (DebugMode == true) // 開発モードの場合
            {
                // シーンを読み込んだらコールバックが呼ばれる
                StartCoroutine("LoadSceneCallBack", scene.ToString());
            }
            else if (scene.ToString() != "Debug") // リリースモードの場合
            {
                Debug.unityLogger.logEnabled = false;

                // シーンを読み込んだらコールバックが呼ばれる
                StartCoroutine("LoadSceneCallBack", scene.ToString());
            }
        }

        // PlayerPrefsロード
        GameData.LoadPrefs();

        // リソースフォルダ確認
        ResourceFolderCheck();
    }

    /// <summary>
    /// プッシュ通知からトークンを抽出し標準出力(Debug.Log)に出力
    /// </summary>
    public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        Debug.Log("Received Registration Token: " + token.Token);
    }

    /// <summary>
    /// プッシュ通知からメッセージを抽出し標準出力(Debug.Log)に出力
    /// </summary>
    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Debug.Log("Received a new message from: " + e.Message.From);
    }

    /// <summary>
    /// シーンを読み込んだらコールバックが呼ばれる
    /// </summary>
    /// <param name="scene_name">シーン名</param>
    private IEnumerator LoadSceneCallBack(string scene_name)
    {
        // シーン読み込み
        yield return SceneManager.LoadSceneAsync(scene_name, LoadSceneMode.Additive);

        switch(scene_name)
        {
            // ----- ----- ----- ----- 「ビューワー」 ----- ----- ----- ----- //
            case "ViewScene":
            {
                // 各キャンバス取得
                Main_Canvas_Ctr = GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>();
                Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
                Message_Canvas_Ctr = GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>();

                // ロードポップアップ可視化
                Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.Loading);

                // アクセストークンの有無で判定
                if (GameData.Access_Token == string.Empty)
                {
                    PostUsersNew();
                }
                else
                {
                    PostUserLogin();
                }
                break;
            }
        }
    }

    /// <summary>
    /// 許可リクエスト
    /// </summary>
    void Android_Permission()
    {
        if (UniAndroidPermission.IsPermitted(AndroidPermission.WRITE_EXTERNAL_STORAGE) == false)
        {
            Debug.Log("パーミッション許可していないものがある");
            Message_Canvas_Ctr.ActivePopup(MessageCanvasCtr.MessageType.Normal, "ご協力お願い致します", "権限を許可して頂けないと正しく動作しない恐れがございます。\nご了承下さい。", "閉じる", string.Empty);
            UniAndroidPermission.RequestPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE);
            return;
        }
    }

    /// <summary>
    /// リソースフォルダの有無をチェック
    /// </summary>
    private void ResourceFolderCheck()
    {
        // 挿絵の背景アセットバンドル
        if (!Directory.Exists(Application.persistentDataPath + "/resource/texture/adventure/background"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/texture/adventure/background");
        }

        // 立ち絵のアセットバンドル
        if (!Directory.Exists(Application.persistentDataPath + "/resource/texture/adventure/portrait"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/texture/adventure/portrait");
        }

        // 挿絵一覧のアセットバンドル
        if (!Directory.Exists(Application.persistentDataPath + "/resource/texture/adventure/album"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/texture/adventure/album");
        }

        // バナー一覧のアセットバンドル
        if (!Directory.Exists(Application.persistentDataPath + "/resource/texture/home/banner"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/texture/home/banner");
        }

        // 本棚のアセットバンドル
        if (!Directory.Exists(Application.persistentDataPath + "/resource/texture/home/book"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/texture/home/book");
        }

        // 本の選択画像のアセットバンドル
        if (!Directory.Exists(Application.persistentDataPath + "/resource/texture/bookchoice"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/texture/bookchoice");
        }

        // おしらせ用のHTMLデータ
        if (!Directory.Exists(Application.persistentDataPath + "/resource/html/news"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/html/news");
        }

        // ヘルプ用のHTMLデータ
        if (!Directory.Exists(Application.persistentDataPath + "/resource/html/help"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/html/help");
        }

        // ヒロイン人生の選択画像のアセットバンドル
        if (!Directory.Exists(Application.persistentDataPath + "/resource/texture/characterchoice"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/texture/characterchoice");
        }

        // 背景メタ情報のアセットバンドル
        if (!Directory.Exists(Application.persistentDataPath + "/resource/texture/adventure/background/meta"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/texture/adventure/background/meta");
        }

        // 立ち絵メタ情報のアセットバンドル
        if (!Directory.Exists(Application.persistentDataPath + "/resource/texture/adventure/portrait/meta"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/resource/texture/adventure/portrait/meta");
        }
    }

    /// <summary>
    /// サーバー通信 : 作成
    /// </summary>
    private void PostUsersNew()
    {
        // サーバー通信用OBJ生成
        GameObject server_object = new GameObject("Users_API");

        // サーバー通信用コンポーネントアタッチ
        ServerRequestCtr Request = server_object.AddComponent<ServerRequestCtr>();

        // コールバック
        Request.ApiCallback += CallBackUsersAPI;

        // フォームオブジェクトを生成
        WWWForm form = new WWWForm();
        form.AddField("app_access_token", TelravelManager.CurrentAppToken);
        form.AddField("locale", GameData.User_Lang);
        form.AddField("version", Application.version);

        // API設定
        Request.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users, form, TelravelManager.CurrentAppToken, string.Empty, true);
    }

    /// <summary>
    /// サーバー通信 : 作成 : コールバック
    /// </summary>
    private void CallBackUsersAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            // ユーザーID更新
            GameData.User_ID = json["data"]["id"].str;

            // ユーザートークン更新
            GameData.Access_Token = json["data"]["access_token"].str;

            // データセーブ
            GameData.SavePrefs();

            // UIワードデータ取得
            UI_WordsGet();
        }
    }

    /// <summary>
    /// サーバー通信 : ログイン
    /// </summary>
    private void PostUserLogin()
    {
        // サーバー通信用OBJ生成
        GameObject server_object = new GameObject("User_Login_API");

        // サーバー通信用コンポーネントアタッチ
        ServerRequestCtr Request = server_object.AddComponent<ServerRequestCtr>();

        // コールバック
        Request.ApiCallback += CallBackUserLoginAPI;

        // フォームオブジェクトを生成
        WWWForm form = new WWWForm();
        form.AddField("version", Application.version);

        // API設定
        Request.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_login, form, GameData.Access_Token, string.Empty, true);
    }

    /// <summary>
    /// サーバー通信 : ログイン : コールバック
    /// </summary>
    private void CallBackUserLoginAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            string[] string_force_update_version = json["data"]["app"]["force_update_version"].str.Split('.');
            int[] int_force_update_version = new int[3]; // 強制アプリバージョン

            // int型に変換
            for (int i = 0; i < string_force_update_version.Length; i++)
            {
                int_force_update_version[i] = int.Parse(string_force_update_version[i]);
            }

            string[] string_version = Application.version.Split('.');
            int[] int_version = new int[3]; // 現在のアプリバージョン

            // int型に変換
            for (int i = 0; i < string_version.Length; i++)
            {
                int_version[i] = int.Parse(string_version[i]);
            }

            Debug.Log(Application.version + "<" + json["data"]["app"]["force_update_version"].str);
            if (int_version[0] < int_force_update_version[0])
            {
                force_update_flg = true;
            }
            else if (int_version[0] == int_force_update_version[0])
            {
                if (int_version[1] < int_force_update_version[1])
                {
                    force_update_flg = true;
                }
                else if (int_version[1] == int_force_update_version[1])
                {
                    if (int_version[2] < int_force_update_version[2])
                    {
                        force_update_flg = true;
                    }
                }
            }

            // UIワードデータ取得
            UI_WordsGet();
        }
    }

    /// <summary>
    /// サーバー通信 : UIワードデータ取得
    /// </summary>
    private void UI_WordsGet()
    {
        // サーバー通信用OBJ生成
        GameObject server_object = new GameObject("UI_Label_API");

        // サーバー通信用コンポーネントアタッチ
        ServerRequestCtr Request = server_object.AddComponent<ServerRequestCtr>();

        // コールバック
        Request.ApiCallback += CallBackUILabelAPI;

        // フォームオブジェクトを生成
        WWWForm form = new WWWForm();

        // API設定
        Request.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.ui_words, form, GameData.Access_Token, string.Empty, true);
    }

    /// <summary>
    /// サーバー通信 : UIワードデータ取得 : コールバック
    /// </summary>
    private void CallBackUILabelAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            // JSON Data格納
            GameData.Now_Label_json = json["data"];
            
            if (force_update_flg)
            {
                GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>().ActivePopup(MessageCanvasCtr.MessageType.ForceUpdate, GameData.UI_Label("force_update_title"), GameData.UI_Label("force_update_description"), GameData.UI_Label("common_appstore_button"), string.Empty);
            }
            else
            {
                MyPageManager.Reload = false;

                // マイページを読み込む
                Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, false, false, FadeCanvasCtr.Popup.Loading);
            }
        }
    }
}
