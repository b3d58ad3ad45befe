/*
 * A ScriptableObject singleton holds the run configuration: a debug flag, the target server and
 * the target store. Every static property reads through Instance, so the first access of any one
 * of them loads the "TelravelManager" asset from Resources, or creates a default object when that
 * load fails. The derived properties turn the current server into a base URL and header value, and
 * the current store and server pair into an app token. Setters change the shared instance, so
 * later reads anywhere in the game see the new value.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// ルーブル管理
/// </summary>
public class TelravelManager : ScriptableObject
{
    /// <summary>
    /// This is null until the first Instance access. After that, every call returns the same cached
    /// object.
    /// </summary>
    private static TelravelManager s_pInstance = null;

    // 開発サーバーURL //
    private const string DEV_SERVER_URL = "https://test-api.service.example/v1.1/";

    // リリースサーバーURL //
    private const string RELEASE_SERVER_URL = "https://api.service.example/v1.1/";

    // 開発サーバーHeaders情報 //
    private const string DEV_SERVER_HEADERS = "Bearer YOUR_DEV_SERVER_JWT";

    // リリースサーバーHeaders情報 //
    private const string RELEASE_SERVER_HEADERS = "Bearer YOUR_RELEASE_SERVER_JWT";

    // 開発サーバーL_ACCESS_TOKENキー情報 //
    private const string DEV_SERVER_GOOGLE_PLAY_ACCESS_TOKEN       = "YOUR_DEV_GOOGLE_PLAY_APP_TOKEN";
    private const string DEV_SERVER_APP_STORE_ACCESS_TOKEN         = "YOUR_DEV_APP_STORE_APP_TOKEN";
    private const string DEV_SERVER_AMAZON_APP_STORE_ACCESS_TOKEN  = "abc";
    private const string DEV_SERVER_XIAOMI_APP_STORE_ACCESS_TOKEN  = "abc";

    // リリースサーバーL_ACCESS_TOKENキー情報 //
    private const string RELEASE_SERVER_GOOGLE_PLAY_ACCESS_TOKEN        = "YOUR_RELEASE_GOOGLE_PLAY_APP_TOKEN";
    private const string RELEASE_SERVER_APP_STORE_ACCESS_TOKEN          = "YOUR_RELEASE_APP_STORE_APP_TOKEN";
    private const string RELEASE_SERVER_AMAZON_APP_STORE_ACCESS_TOKEN   = "";
    private const string RELEASE_SERVER_XIAOMI_APP_STORE_ACCESS_TOKEN   = "";

    // 起動時のデバッグ確認フラグ //
    [SerializeField]
    private bool Debug_Mode = false;

    // 使用するサーバー情報 //
    [SerializeField]
    private eServer m_eCurrentServer;

    // 使用するストア情報 //
    [SerializeField]
    private eStore m_eCurrentStore;

    /// <summary>
    /// サーバー情報
    /// </summary>
    public enum eServer
    {
        /// <summary>
        /// DEV_SERVER is the enum's zero value. An instance made by CreateInstance, or an asset
        /// where this field was never set, therefore targets the dev server.
        /// </summary>
        DEV_SERVER,        // 開発
        RELEASE_SERVER,    // リリース
    }

    /// <summary>
    /// ストア情報
    /// </summary>
    public enum eStore
    {
        /// <summary>
        /// GOOGLE_PLAY is the zero value, so it is the store used when nothing else has been set.
        /// </summary>
        GOOGLE_PLAY,         // GOOGLE PLAY
        APP_STORE,           // APP STORE
        AMAZON_APP_STORE,    // AMAZON APP STORE
        XIAOMI_APP_STORE,    // XIAOMI APP STORE
    }

    /// <summary>
    /// インスタンス取得
    /// </summary>
    public static TelravelManager Instance
    {
        // Resources.Load returns null when the asset is absent, and the as cast gives null when
        // the asset is of another type. Either case falls through to CreateInstance, which gives
        // an in-memory object holding the field defaults: debug off, DEV_SERVER and GOOGLE_PLAY.
        get 
        {
            // インスタンスが存在しない場合はロードする
            if (s_pInstance == null)
            {
                // Resources からアセットを取得する
                s_pInstance = Resources.Load("TelravelManager") as TelravelManager;

                // ロードできない場合はインスタンス作る
                if (s_pInstance == null)
                {
                    // クラスのインスタンスを作成する
                    s_pInstance = ScriptableObject.CreateInstance<TelravelManager>();
                }
            }
            return s_pInstance;
        }
    }

    /// <summary>
    /// 設定の保存（現在は処理なし）
    /// </summary>
    public static void Save()
    {
    }

    /// <summary>
    /// 起動時のデバッグ確認 getter, setter
    /// </summary>
    public static bool CurrentDebugMode
    {
        get
        {
            // Reading this at startup, as GameDataManager does in Awake, is what triggers the
            // asset load if nothing has touched Instance yet.
            return Instance.Debug_Mode;
        }
        set
        {
            // The new value goes straight into the shared instance, so every later
            // CurrentDebugMode read returns it for the rest of the session.
            Instance.Debug_Mode = value;
            Save();
        }
    }

    /// <summary>
    /// 使用サーバー情報セレクト getter, setter
    /// </summary>
    public static eServer CurrentServer
    {
        get
        {
            return Instance.m_eCurrentServer;
        }
        set
        {
            Instance.m_eCurrentServer = value;
            Save();
        }
    }

    /// <summary>
    /// 使用ストア情報セレクト getter, setter
    /// </summary>
    public static eStore CurrentStore
    {
        get
        {
            return Instance.m_eCurrentStore;
        }
        set
        {
            Instance.m_eCurrentStore = value;
            Save();
        }
    }

    /// <summary>
    /// アクティブなサーバーのURLを返す
    /// </summary>
    public static string CurrentSercerUrl
    {
        get
        {
            string Server_url = string.Empty;

            // The base URL follows only the server setting, not the store. For example,
            // RELEASE_SERVER returns RELEASE_SERVER_URL. A value outside the two enum members
            // matches no case and returns an empty string.
            switch (Instance.m_eCurrentServer)
            {
                case eServer.DEV_SERVER:
                {
                    Server_url = DEV_SERVER_URL;
                    break;
                }
                case eServer.RELEASE_SERVER: 
                {
                    Server_url = RELEASE_SERVER_URL;
                    break;
                }
            }
            return Server_url;
        }
    }

    /// <summary>
    /// アクティブなサーバーのHeadersを返す
    /// </summary>
    public static string CurrentSercerHeaders
    {
        get
        {
            string Headers = string.Empty;

            // The returned string is the complete header value, including the scheme word before
            // the token, and is chosen by the server setting alone. An unmatched enum value
            // returns an empty string.
            switch (Instance.m_eCurrentServer)
            {
                case eServer.DEV_SERVER:
                {
                    Headers = DEV_SERVER_HEADERS;
                    break;
                }
                case eServer.RELEASE_SERVER:
                {
                    Headers = RELEASE_SERVER_HEADERS;
                    break;
                }
            }
            return Headers;
        }
    }

    /// <summary>
    /// アクティブなサーバー・ストアで使用するL_ACCESS_TOKENキーを返す
    /// </summary>
    public static string CurrentAppToken
    {
        get
        {
            string App_Token = string.Empty;

            // The lookup takes two levels: the store selects the outer case, then the server
            // selects the constant inside it. For example, APP_STORE with RELEASE_SERVER returns
            // RELEASE_SERVER_APP_STORE_ACCESS_TOKEN. Changing either setting changes the token
            // sent by PostUsersNew.
            switch (Instance.m_eCurrentStore)
            {
                case eStore.GOOGLE_PLAY: // GOOGLE PLAY
                {
                    switch (Instance.m_eCurrentServer)
                    {
                        case eServer.DEV_SERVER:
                        {
                            App_Token = DEV_SERVER_GOOGLE_PLAY_ACCESS_TOKEN;
                            break;
                        }
                        case eServer.RELEASE_SERVER:
                        {
                            App_Token = RELEASE_SERVER_GOOGLE_PLAY_ACCESS_TOKEN;
                            break;
                        }
                    }
                    break;
                }
                case eStore.APP_STORE: // APP STORE
                {
                    switch (Instance.m_eCurrentServer)
                    {
                        case eServer.DEV_SERVER:
                        {
                            App_Token = DEV_SERVER_APP_STORE_ACCESS_TOKEN;
                            break;
                        }
                        case eServer.RELEASE_SERVER:
                        {
                            App_Token = RELEASE_SERVER_APP_STORE_ACCESS_TOKEN;
                            break;
                        }
                    }
                    break;
                }
                case eStore.AMAZON_APP_STORE: // AMAZON APP STORE
                {
                    switch (Instance.m_eCurrentServer)
                    {
                        case eServer.DEV_SERVER:
                        {
                            App_Token = DEV_SERVER_AMAZON_APP_STORE_ACCESS_TOKEN;
                            break;
                        }
                        case eServer.RELEASE_SERVER:
                        {
                            App_Token = RELEASE_SERVER_AMAZON_APP_STORE_ACCESS_TOKEN;
                            break;
                        }
                    }
                    break;
                }
                case eStore.XIAOMI_APP_STORE:// XIAOMI APP STORE
                {
                    switch (Instance.m_eCurrentServer)
                    {
                        case eServer.DEV_SERVER:
                        {
                            App_Token = DEV_SERVER_XIAOMI_APP_STORE_ACCESS_TOKEN;
                            break;
                        }
                        case eServer.RELEASE_SERVER:
                        {
                            App_Token = RELEASE_SERVER_XIAOMI_APP_STORE_ACCESS_TOKEN;
                            break;
                        }
                    }
                    break;
                }
            }
            // Any store and server pair not matched above leaves App_Token at its initial empty
            // string.
            return App_Token;
        }
    }
}
