/*
 * Holds the game's shared state in static fields: the login token and user ID, settings flags kept
 * as strings, the coin counts, and the JSON used for book choice and UI labels. LoadPrefs fills
 * the string fields from PlayerPrefs, puts in a default for each missing key, and then calls
 * SavePrefs so that those defaults are written back at once. After the first launch every key
 * exists on disk. The token and user ID go under key names chosen by
 * TelravelManager.CurrentServer, so the dev and release credentials sit side by side without
 * overwriting each other. Honey_Stone, Honey_Ticket, the JSON fields and User_choice_ID are not
 * read or written by LoadPrefs or SavePrefs. UI_Label only finds text after Now_Label_json has
 * been assigned.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// ゲーム通じて共通のデータ類
/// </summary>
public class GameData
{
    /// <summary>ユーザーキー</summary>
    public static string Access_Token = string.Empty;
    /// <summary>ユーザーID</summary>
    public static string User_ID = string.Empty;
    /// <summary>ユーザーの使用端末情報</summary>
    public static string User_OS_Data  = string.Empty;

    /// <summary>PlayerPrefs : 年齢チェックフラグ</summary>
    public static string Age_Check = string.Empty;
    /// <summary>ユーザーの言語</summary>
    public static string User_Lang = string.Empty;
    /// <summary>初回起動</summary>
    public static string First_Time = string.Empty;
    /// <summary>音設定</summary>
    public static string Sound_Mute = string.Empty;
    /// <summary>バイブ設定</summary>
    public static string Vibration = string.Empty;

    /// <summary>本棚から「プロロに飛べるフラグ」</summary>
    public static string BookChoice_Read_Prologue = string.Empty;
    /// <summary>ハニーストーンの所持数</summary>
    public static int Honey_Stone = 0;
    /// <summary>ハニーチケットの所持数</summary>
    public static int Honey_Ticket = 0;
    /// <summary>本の選択で使うJSONデータ</summary>
    public static JSONObject Choice_Book_json = null;
    /// <summary>表示するラベル管理JSONデータ</summary>
    public static JSONObject Now_Label_json = null;
    /// <summary>ユーザーが選択した物語ID</summary>
    public static List<string> User_choice_ID = new List<string>();

    /// <summary>
    /// PlayerPrefs : ゲーム起動時にデータロードし格納する
    /// </summary>
    public static void LoadPrefs()
    {
        // The server setting picks which key pair is read. The same device can hold a dev token
        // and a release token, and switching CurrentServer between launches loads the other pair.
        // SavePrefs uses the same switch, so each pair is written back only under its own server's
        // keys.
        switch(TelravelManager.CurrentServer)
        {
            case TelravelManager.eServer.DEV_SERVER:

                // 開発：アクセストークン
                if (PlayerPrefs.HasKey("Dev_Access_Token") == true)
                {
                    Access_Token = PlayerPrefs.GetString("Dev_Access_Token");
                }
                else
                {
                    Debug.LogWarning("Dev_Access_Token がないです");
                    // An empty token is the state that GameDataManager checks to decide between
                    // registering a new user and logging in. Clearing it here on a missing key
                    // sends a fresh install down the registration path.
                    Access_Token = string.Empty;
                }

                // 開発：ユーザーID
                if (PlayerPrefs.HasKey("Dev_User_ID") == true)
                {
                    User_ID = PlayerPrefs.GetString("Dev_User_ID");
                }
                else
                {
                    Debug.LogWarning("Dev_User_ID がないです");
                    User_ID = string.Empty;
                }
                break;

            case TelravelManager.eServer.RELEASE_SERVER:

                // リリース：アクセストークン
                if (PlayerPrefs.HasKey("Release_Access_Token") == true)
                {
                    Access_Token = PlayerPrefs.GetString("Release_Access_Token");
                }
                else
                {
                    Debug.LogWarning("Release_Access_Token がないです");
                    Access_Token = string.Empty;
                }

                // リリース：ユーザーID
                if (PlayerPrefs.HasKey("Release_User_ID") == true)
                {
                    User_ID = PlayerPrefs.GetString("Release_User_ID");
                }
                else
                {
                    Debug.LogWarning("Release_User_ID がないです");
                    User_ID = string.Empty;
                }
                break;
        }

        // ユーザーの使用端末情報
        if (PlayerPrefs.HasKey("User_OS_Data") == true)
        {
            User_OS_Data = PlayerPrefs.GetString("User_OS_Data");
        }
        else
        {
            Debug.LogWarning("User_OS_Data がないです");
            // With no saved value, the live OS string from SystemInfo is used. SavePrefs then
            // stores it, so later launches read that stored copy rather than the current OS
            // string.
            User_OS_Data = SystemInfo.operatingSystem;
        }

        // 年齢チェックフラグ
        if (PlayerPrefs.HasKey("Age_Check") == true)
        {
            Age_Check = PlayerPrefs.GetString("Age_Check");
        }
        else
        {
            Debug.LogWarning("Age_Check がないです");
            // Flags are plain strings, and their casing is not uniform: Age_Check defaults to
            // lowercase "false", while the other flags default to "False" or "True". Code
            // comparing these with string equality must match the exact stored casing. bool.Parse
            // would accept either form.
            Age_Check = "false";
        }

        // 音設定
        if (PlayerPrefs.HasKey("Sound_Mute") == true)
        {
            Sound_Mute = PlayerPrefs.GetString("Sound_Mute");
        }
        else
        {
            Debug.LogWarning("Sound_Mute がないです");
            Sound_Mute = "False";
        }

        // バイブ設定
        if (PlayerPrefs.HasKey("Vibration") == true)
        {
            Vibration = PlayerPrefs.GetString("Vibration");
        }
        else
        {
            Debug.LogWarning("Vibration がないです");
            Vibration = "False";
        }

        // ユーザーの言語
        if (PlayerPrefs.HasKey("User_Lang") == true)
        {
            User_Lang = PlayerPrefs.GetString("User_Lang");
        }
        else
        {
            Debug.LogWarning("User_Lang がないです");

            // This runs only when no language was saved. The device language maps to a short code;
            // for example, SystemLanguage.ChineseTraditional gives "zh-tw". Any language not
            // listed, such as Dutch, falls to the default "en". Once SavePrefs stores the result,
            // later changes to the device language no longer affect User_Lang.
            switch (Application.systemLanguage)
            {
                // 日本語
                case SystemLanguage.Japanese:
                {
                    User_Lang = "ja";
                    Debug.LogWarning("User_Lang = ja に設定しました");
                    break;
                }
                // フランス語
                case SystemLanguage.French:
                {
                    User_Lang = "fr";
                    Debug.LogWarning("User_Lang = fr に設定しました");
                    break;
                }
                // ポルトガル語
                case SystemLanguage.Portuguese:
                {
                    User_Lang = "pt";
                    Debug.LogWarning("User_Lang = pt に設定しました");
                    break;
                }
                // 簡体字中国語
                case SystemLanguage.ChineseSimplified:
                {
                    User_Lang = "zh-cn";
                    Debug.LogWarning("User_Lang = zh-cn に設定しました");
                    break;
                }
                // 繁体字中国語
                case SystemLanguage.ChineseTraditional:
                {
                    User_Lang = "zh-tw";
                    Debug.LogWarning("User_Lang = zh-tw に設定しました");
                    break;
                }
                // 韓国語
                case SystemLanguage.Korean:
                {
                    User_Lang = "ko";
                    Debug.LogWarning("User_Lang = ko に設定しました");
                    break;
                }
                // イタリア語
                case SystemLanguage.Italian:
                {
                    User_Lang = "it";
                    Debug.LogWarning("User_Lang = it に設定しました");
                    break;
                }
                // ドイツ語
                case SystemLanguage.German:
                {
                    User_Lang = "de";
                    Debug.LogWarning("User_Lang = de に設定しました");
                    break;
                }
                // ロシア語
                case SystemLanguage.Russian:
                {
                    User_Lang = "ru";
                    Debug.LogWarning("User_Lang = ru に設定しました");
                    break;
                }
                // ギリシャ語
                case SystemLanguage.Greek:
                {
                    User_Lang = "el";
                    Debug.LogWarning("User_Lang = el に設定しました");
                    break;
                }
                // 英語
                case SystemLanguage.English:
                {
                    User_Lang = "en";
                    Debug.LogWarning("User_Lang = en に設定しました");
                    break;
                }
                // スペイン語
                case SystemLanguage.Spanish:
                {
                    User_Lang = "es";
                    Debug.LogWarning("User_Lang = es に設定しました");
                    break;
                }
                // アラビア語
                case SystemLanguage.Arabic:
                {
                    User_Lang = "ar";
                    Debug.LogWarning("User_Lang = ar に設定しました");
                    break;
                }
                // 上記以外は、英語へ設定する
                default:
                {
                    User_Lang = "en";
                    Debug.LogWarning("User_Lang = en に設定しました");
                    break;
                }
            }
        }

        // 本棚から「プロロに飛べるフラグ」
        if (PlayerPrefs.HasKey("BookChoice_Read_Prologue") == true)
        {
            BookChoice_Read_Prologue = PlayerPrefs.GetString("BookChoice_Read_Prologue");
        }
        else
        {
            Debug.LogWarning("BookChoice_Read_Prologue がないです");
            BookChoice_Read_Prologue = "False";
        }

        // 初回起動
        if (PlayerPrefs.HasKey("First_Time") == true)
        {
            First_Time = PlayerPrefs.GetString("First_Time");
        }
        else
        {
            Debug.LogWarning("First_Time がないです");
            // A missing key is treated as the first launch. Because SavePrefs runs at the end of
            // LoadPrefs, the key exists from then on, and First_Time reads back "True" on every
            // launch until other code assigns a different value and saves it.
            First_Time = "True";
        }

        Debug.Log("PlayerPrefsロード完了");

        // ロードした値を保存する
        SavePrefs();
    }

    /// <summary>
    /// PlayerPrefs : データセーブする
    /// </summary>
    public static void SavePrefs()
    {
        // ユーザー認証
        switch(TelravelManager.CurrentServer)
        {
            // Only the pair for the current server is written. The other server's stored token and
            // ID are left untouched.
            case TelravelManager.eServer.DEV_SERVER:

                // 開発：アクセストークン
                PlayerPrefs.SetString("Dev_Access_Token", Access_Token);

                // 開発：ユーザーID
                PlayerPrefs.SetString("Dev_User_ID", User_ID);
                break;

            case TelravelManager.eServer.RELEASE_SERVER:

                // リリース：アクセストークン
                PlayerPrefs.SetString("Release_Access_Token", Access_Token);

                // リリース：ユーザーID
                PlayerPrefs.SetString("Release_User_ID", User_ID);
                break;
        }

        // ユーザーの使用端末情報
        PlayerPrefs.SetString("User_OS_Data", User_OS_Data);

        // 年齢チェックフラグ
        PlayerPrefs.SetString("Age_Check", Age_Check);

        // 音設定
        PlayerPrefs.SetString("Sound_Mute", Sound_Mute);

        // バイブ設定
        PlayerPrefs.SetString("Vibration", Vibration);

        // ユーザーの言語
        PlayerPrefs.SetString("User_Lang", User_Lang);

        // 本棚から「プロロに飛べるフラグ」
        PlayerPrefs.SetString("BookChoice_Read_Prologue", BookChoice_Read_Prologue);

        // 初回起動
        PlayerPrefs.SetString("First_Time", First_Time);

        // 保存を完了させるため
        PlayerPrefs.Save();

        // PlayerPrefs.Save above flushes the values to disk right away, so they survive even if
        // the app is killed before a normal quit.
        Debug.Log("PlayerPrefsセーブ完了");
    }

    /// <summary>
    /// Unix時間を DateTime型 (UTC) に変換する
    /// </summary>
    public static System.DateTime UnixTimeToDateTime(double unixTime)
    {
        // まず、1970年1月1日0時0分0秒(UTC)のDateTime型変数を取る
        System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

        // 引数で指定した秒数を加算する
        dateTime = dateTime.AddSeconds(unixTime);

        // The seconds are added to the Unix epoch in UTC, so 86400 gives exactly one day after the
        // epoch, and negative input gives earlier times. The result's Kind is Utc; call
        // ToLocalTime before showing it as local time.
        return dateTime;
    }

    /// <summary>
    /// 文字列のエスケープを解除する
    /// </summary>
    public static string UnEscape(string str)
    {
        // Null and empty input both return an empty string without reaching Regex.Unescape, so
        // callers never get null back.
        string ret = string.Empty;

        if (!string.IsNullOrEmpty(str))
        {
            // This turns escape sequences into the characters they stand for; for example, a
            // backslash followed by n becomes one line break. A malformed escape makes
            // Regex.Unescape throw ArgumentException, which is not caught here.
            ret = Regex.Unescape(str);
        }
        
        return ret;
    }

    /// <summary>
    /// 表示するラベルを返す
    /// </summary>
    public static string UI_Label(string key)
    {
        string ret = string.Empty;

        // ラベルキー
        if (Now_Label_json != null && Now_Label_json.HasField(key))
        {
            // Label values from the server are unescaped before display, so a newline written as
            // an escape in the JSON shows as a real line break.
            ret = UnEscape(Now_Label_json[key].str);
        }
        else if (TelravelManager.CurrentDebugMode)
        {
            // In debug mode a missing key, or labels not loaded yet, shows a red rich-text marker
            // so the gap is visible on screen. Outside debug mode the label is simply blank.
            ret = "<color=#ff0000>missing!!</color>";
        }
        else
        {
            ret = string.Empty;
        }

        return ret;
    }
}
