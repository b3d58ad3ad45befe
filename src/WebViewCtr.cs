using UnityEngine;
using System.IO;

public class WebViewCtr : MonoBehaviour {
    #region Save Variable
    /// <summary>
    /// Appended straight after persistentDataPath with no separator, so it needs its own leading
    /// slash and file name, for example "/news.html".
    /// </summary>
    public string FolderPath;               // フォルダーまでのPath先
    /// <summary>
    /// Left margin passed to SetMargins, as are the other three sizes.
    /// </summary>
    public int Left_size;                  // Webview 左の余白
    public int Top_size;                  // Webview 上の余白
    public int Right_size;                // Webview 右の余白
    public int Bottom_size;               // Webview 下の余白
    /// <summary>
    /// Taken from this GameObject in Awake.
    /// </summary>
    private WebViewObject webViewObject;    // Webのオブジェクト
    /// <summary>
    /// Holds the plain path while the file is written. Spaces are then replaced with "%20" for the
    /// URL only.
    /// </summary>
    private string FilePath;                // ファイルまでのPath先
    #endregion Save Variable

    #region BaseFunction
    /// <summary>
    /// 生成時の親クラスで行われる処理
    /// </summary>
    private void Awake() {
        // Webオブジェクトの取得
        webViewObject = gameObject.GetComponent<WebViewObject>();
    }
    #endregion BaseFunction

    /// <summary>
    /// ニュース情報を詰める処理
    /// </summary>
    /// <param name="html">html形式のニュース情報</param>
    public void SetNews(string html) {
        // 書き出し先のファイルパス
        FilePath = Application.persistentDataPath + FolderPath;
        // 渡された文字列をhtmlファイルに書き出す
        PrepareHTML(html);
        // Webviewの初期化
        webViewObject.Init(msg => {
            // Messages the page sends to Unity are logged.
            Debug.Log(msg);
        });
        
        // 空白を「%20」に変更する
        FilePath = FilePath.Replace(" ", "%20");
        // htmlの読み込みを行う
        webViewObject.LoadURL("file://" + FilePath);
        // WebView表示
        webViewObject.SetVisibility(true);
        // WebViewのサイズ調整
        webViewObject.SetMargins(Left_size, Top_size, Right_size, Bottom_size);
    }

    /// <summary>
    /// Hides the view. The written file and the loaded page are kept.
    /// </summary>
    public void ClearWebView() {
        // SetNews makes the view visible again.
        webViewObject.SetVisibility(false);
    }

    /// <summary>
    /// ファイルの書き込み
    /// </summary>
    /// <param name="html">htmlの情報</param>
    private void PrepareHTML(string html) {
        // false means an existing file is overwritten, not appended to.
        using (var writer = new StreamWriter(FilePath, false)) {
            // The whole HTML string is written in one call.
            writer.Write(html);
            // Closes the writer inside the using block, which also disposes it.
            writer.Close();
        }
        // Returns only after the file is written, so LoadURL in SetNews reads the new content.
        return;
    }
}
