/*
 * Builds a support mail and opens it in the device's mail app through a mailto link. MailAdressFix
 * picks the address, the subject tag and a divider by the user's language. MailSubjectFix adds the
 * store name and user ID to the subject. MailBodyFix fills in device and build details. The three
 * must run in that order, because the later two read Inquiry and Caution_Statement from the first.
 * OnClickMailBtn runs them all again and URI-escapes the subject and body.
 */
using UnityEngine;

public class MailCtr : MonoBehaviour {
    #region Save Variable
    /// <summary>
    /// Read from TelravelManager.CurrentStore in MailSubjectFix.
    /// </summary>
    private TelravelManager.eStore Store_Type;    // ストアの種類
    /// <summary>
    /// Chosen by language: "ja" and "fr" have their own address, and every other value, null
    /// included, gets the English one.
    /// </summary>
    private string Mail_adress;                 // メールアドレス
    /// <summary>
    /// Stays empty when the current store matches no case in MailSubjectFix.
    /// </summary>
    private string Subject;                     // 件名
    /// <summary>
    /// Localized word placed after the 【…】 tag in the subject.
    /// </summary>
    private string Inquiry;                     // 件名の 【～】 内のお問い合わせ 文字列
    /// <summary>
    /// Rebuilt from empty on every call, so repeated presses do not add the details again.
    /// </summary>
    private string Body;                        // 本文
    /// <summary>
    /// Divider line placed above the automatic details.
    /// </summary>
    private string Caution_Statement;           // 本文の警告文

    /// <summary>
    /// Used when User_Lang is "ja".
    /// </summary>
    private string MAIL_ADRESS_JP = "support_ja@mail.example";   // 日本語問い合わせアドレス
    /// <summary>
    /// Fallback address for every language other than "ja" and "fr".
    /// </summary>
    private string MAIL_ADRESS_EN = "support_en@mail.example";    // 英語問い合わせアドレス
    /// <summary>
    /// Used when User_Lang is "fr".
    /// </summary>
    private string MAIL_ADRESS_FR = "support_fr@mail.example";    // フランス語問い合わせアドレス
    #endregion Save Variable

    #region BaseFunction
    /// <summary>
    /// スタートで行う処理
    /// </summary>
    void Start() {
        // Must run first, because it sets Inquiry and Caution_Statement.
        MailAdressFix();    // メールアドレスの設定

        // Uses Inquiry and reads the current store and user ID.
        MailSubjectFix();   // 件名の設定

        // Uses Caution_Statement from MailAdressFix.
        MailBodyFix();      // 本文の設定

    }

    /// <summary>
    /// メールアドレスを設定する
    /// </summary>
    private void MailAdressFix() {
        // 空文字設定
        Mail_adress = string.Empty;
        // Caution_Statement is not cleared here, but every branch of the switch below sets it.
        Inquiry = string.Empty;
        // 選択言語を取得する
        switch (GameData.User_Lang) {
            // 日本語なら
            case "ja": {
                    Mail_adress = MAIL_ADRESS_JP;
                    Inquiry = "お問い合わせ";
                    Caution_Statement = "----- 以下はそのまま -----";
                }
                break;
            // フランス語なら
            case "fr": {
                    Mail_adress = MAIL_ADRESS_FR;
                    Inquiry = "Enquête";
                    Caution_Statement = "----- Ci-dessous est le même -----";
                }
                break;
            // 何も情報がないなら
            default: {
                    Mail_adress = MAIL_ADRESS_EN;
                    Inquiry = "Inquiry";
                    Caution_Statement = "----- Below is The Same -----";
                }
                break;
        }
    }

    /// <summary>
    /// 件名文を設定する
    /// </summary>
    private void MailSubjectFix() {
        // 空文字の設定
        Subject = string.Empty;
        // ストアの種類を取得
        Store_Type = TelravelManager.CurrentStore;
        // ストアの種類毎の件名を作成
        switch (Store_Type) {
            // Example subject: with product "Game", Inquiry "Inquiry" and ID 42, this gives "【Game
            // -App Store】Inquiry<42>".
            case TelravelManager.eStore.APP_STORE: {
                    Subject = string.Format(
                        "【{0} -App Store】{1}<{2}>",
                        Application.productName,
                        Inquiry,
                        GameData.User_ID
                        );
                }
                break;

            // Same layout, naming Google Play.
            case TelravelManager.eStore.GOOGLE_PLAY: {
                    Subject = string.Format(
                        "【{0} -Google Play Store】{1}<{2}>",
                        Application.productName,
                        Inquiry,
                        GameData.User_ID
                        );
                }
                break;

            // Same layout, naming the Amazon store.
            case TelravelManager.eStore.AMAZON_APP_STORE: {
                    Subject = string.Format(
                        "【{0} -Amazon Store】{1}<{2}>",
                        Application.productName,
                        Inquiry,
                        GameData.User_ID
                        );
                }
                break;

            // Same layout, naming the Xiaomi store. A store value not listed here leaves Subject
            // empty.
            case TelravelManager.eStore.XIAOMI_APP_STORE: {
                    Subject = string.Format(
                        "【{0} -Xiaomi App Store】{1}<{2}>",
                        Application.productName,
                        Inquiry,
                        GameData.User_ID
                        );
                }
                break;
        }
    }

    /// <summary>
    /// 本文を設定する
    /// </summary>
    private void MailBodyFix() {
        // 空文字に設定
        Body = string.Empty;
        // 自動入力を記入
        Body += string.Format("\n\n{0}\n", Caution_Statement);
        // The body starts with two blank lines before the divider, leaving room for the user's
        // message above it.
        Body += string.Format(
            "ID : 【{0}】\n"
            , GameData.User_ID
            );
        // Product name followed by the build version reported by UniVersionManager.
        Body += string.Format(
            "Bundle : {0} / {1}\n"
            , Application.productName
            , UniVersionManager.GetBuildVersion()
            );
        // OS string as Unity reports it for the device.
        Body += string.Format(
            "OS : {0}\n"
            , SystemInfo.operatingSystem
            );
        // Device model as Unity reports it.
        Body += string.Format(
            "Device : {0}\n"
            , SystemInfo.deviceModel
            );
        // System language enum name, for example "Japanese".
        Body += string.Format(
            "Device Language : {0}\n",
            Application.systemLanguage.ToString()
            );
    }
    #endregion BaseFunction

    #region Button Function
    /// <summary>
    /// メールを送信するボタンを押した際の処理
    /// </summary>
    public void OnClickMailBtn() {
        // Built again now: at scene start a first start has no user id yet, and the language may
        // have changed since.
        Start();
        // メールアプリ起動
        Application.OpenURL(
            "mailto:" + Mail_adress +
            "?subject=" + System.Uri.EscapeDataString(Subject) +
            "&body=" + System.Uri.EscapeDataString(Body)
            );
    }
    #endregion Button Function
}
