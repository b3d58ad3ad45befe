using UnityEngine;

/// <summary>
/// Toggles the debug menu; Awake hides it so the game always starts with the menu closed.
/// </summary>
public class DebugModeCtr : MonoBehaviour {
    #region Save Variable
    public GameObject MenuObj;  // メニューのゲームオブジェクトを取得
    // クラス情報取得
    private DebugMenuCtr MenuCtr;   // メニューの表示非表示を管理
    #endregion Save Variable

    #region BaseFunction
    /// <summary>
    /// 生成時に呼ばれる処理
    /// </summary>
    private void Awake() {
        // ゲーム開始時非表示
        if (MenuObj.activeSelf) {
            // The controller is fetched from the inactive object; GetComponent still finds it.
            MenuObj.SetActive(false);
        }
        // メニュー情報のコントローラーを取得
        MenuCtr = MenuObj.GetComponent<DebugMenuCtr>();
    }
    #endregion BaseFunction

    #region ObjectButton
    #region Button
    /// <summary>
    /// デバッグを起動するボタンを押した際のメニューの設定を行う
    /// </summary>
    public void OnClickDebugMenuBtn() {
        // メニューが非表示中なら表示する
        if (!MenuObj.activeSelf) {
            // Shown first: the menu was hidden by Awake above before its own Awake ran, and that Awake
            // sets up what Initialized uses; it is reset in the same frame, before it is drawn.
            MenuObj.SetActive(true);
            MenuCtr.Initialized();
        }
        // 表示中なら
        else {
            // 非表示
            MenuObj.SetActive(false);
        }
    }
    #endregion Button
    #endregion ObjectButton
}
