/*
 * Acts as pull-to-refresh. When a touch ends with Content's anchored y below Reload_PositonY, it
 * shows the loading overlay, sets MyPageManager.Reload and asks MainCanvasCtr to build MyPage
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using naichilab.InputEvents;

public class ScrollViewReloadCtr : MonoBehaviour
{
    #region Save Variable
    /// <summary>
    /// Its anchoredPosition.y is checked on touch end.
    /// </summary>
    public RectTransform Content;           // コンテンツ情報
    private MainCanvasCtr Main_Canvas_Ctr;  // メインキャンバス情報
    private ConnectingCanvasCtr ConectingCtr;   // 接続キャンバス情報
    /// <summary>
    /// The reload runs only when y is strictly less than this value. At exactly this value, nothing
    /// happens.
    /// </summary>
    public float Reload_PositonY;           // リロードに必要なPositionの値
    #endregion Save Variable

    #region BaseFunction
    /// <summary>
    /// 生成時の親クラスで行われている処理
    /// </summary>
    private void OnEnable()
    {
        // Attached on enable and detached on disable, so a disabled view ignores touch ends.
        TouchManager.Instance.TouchEnd += OnTouchEnd;                       // タッチ終了
    }

    /// <summary>
    /// 論理削除時の親クラスで行われている処理
    /// </summary>
    private void OnDisable()
    {
        TouchManager.Instance.TouchEnd -= OnTouchEnd;                       // タッチ終了
    }
    #endregion BaseFunction

    #region CustomFunction
    /// <summary>
    /// Both controllers are found by object name when the component starts.
    /// </summary>
    private void Start()
    {
        // メインキャンバスの取得
        Main_Canvas_Ctr = GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>();
        // 接続キャンバスの取得
        ConectingCtr = GameObject.Find("ConnectingCanvas").GetComponent<ConnectingCanvasCtr>();
    }

    /// <summary>
    /// タッチ終了時に変更を確認し再生成を行う
    /// </summary>
    /// <param name="sender">自身のデータ</param>
    /// <param name="e">イベントの引数</param>
    private void OnTouchEnd(object sender, CustomInputEventArgs e) {
        // スクロールビューが一定以下になったら
        if (Content.anchoredPosition.y < Reload_PositonY) {
            // 接続キャンバスプレハブを生成
            ConectingCtr.ActiveCreateing(true);
            // 生成時にREload情報を追加する
            MyPageManager.Reload = true;
            // リロードを行うための生成処理(スクロール位置異常によるスクロールビューの挙動不審解消のため)
            Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage,false);
        }
    }
    #endregion CustomFunction
}
