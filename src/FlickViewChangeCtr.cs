/*
 * Moves a horizontal strip of pages one step at a time, from flicks or buttons. On touch start it
 * records whether the touch's screen y lies inside a band set by Flick_content. A later flick
 * steps ContentNowNumber by one within 0..ContentMaxNumber, tweens the local x with iTween and
 * highlights the matching child of the MarkCtr. SetDefaultPosition places the strip at the current
 * page at once, without animation. The touch handlers are attached on enable and detached on
 * disable.
 */
using UnityEngine;
using naichilab.InputEvents;

public class FlickViewChangeCtr : MonoBehaviour {
    #region Enum
    /// <summary>
    /// Selects the vertical touch band checked in OnTouchStart. Banner uses a different band from
    /// the two chapter kinds.
    /// </summary>
    public enum FlickContent {
        Banner,         // バナー
        Chapter,        // 章
        Fnish_Chapter,  // 章の読了版
    }
    #endregion Enum

    #region Save Variable
    /// <summary>
    /// Read on every touch start, so it can be changed at runtime.
    /// </summary>
    public FlickContent Flick_content;      // フリック対象
    /// <summary>
    /// Local x of page 0. Page 0 goes exactly here, with no offset added.
    /// </summary>
    public float Zero_Position;             // 0のポジション
    /// <summary>
    /// Distance per page. For page n greater than 0 the target x is Move * n + 1 + Zero_Position,
    /// so with Move = -720, Zero_Position = 0 and n = 3 the target is -2159.
    /// </summary>
    public float Move;                      // 移動距離
    /// <summary>
    /// Inclusive highest page index. With 3, pages 0 to 3 can be reached, which is four positions.
    /// </summary>
    public int ContentMaxNumber;            // 最大コンテンツ数
    /// <summary>
    /// Current page index, kept between 0 and ContentMaxNumber by every step. Its string form must
    /// match a mark child's name to light it.
    /// </summary>
    public int ContentNowNumber;            // 現在のコンテンツ数
    public GameObject MarksObj;             // 印オブジェクト関連情報
    /// <summary>
    /// Set on each touch start from the Flick_content case, together with Max_TouchPosY.
    /// </summary>
    private float Min_TouchPosY;            // Touch ポジション Y 最小値
    private float Max_TouchPosY;            // Touch ポジション Y 最大値
    /// <summary>
    /// Set again on every touch start. A flick uses the value from the most recent touch start.
    /// </summary>
    private bool Touch_Area_flg;            // 触れるエリアかどうか
    /// <summary>
    /// Last tweened or placed x. It is only written when the page is not 0.
    /// </summary>
    private float PosX;                     // 移動すると決めたPos X の値
    #endregion Save Variable 

    #region BaseFunction
    /// <summary>
    /// 生成時の親クラスで行われている処理
    /// </summary>
    private void OnEnable() {
        // Attached on each enable and removed in OnDisable, so enabling again does not add a
        // second handler.
        TouchManager.Instance.TouchStart += OnTouchStart;                                   // タッチ開始
        TouchManager.Instance.FlickComplete += OnFlickComplete;                             // フリック完了
    }

    /// <summary>
    /// 論理削除時の親クラスで行われている処理
    /// </summary>
    private void OnDisable() {
        // タッチ管理クラスが存在するなら
        if (TouchManager.Instance != null) {
            // The null check lets the component be disabled while the TouchManager is already
            // gone, for example during teardown.
            TouchManager.Instance.TouchStart -= OnTouchStart;                               // タッチ開始
            TouchManager.Instance.FlickComplete -= OnFlickComplete;                         // フリック完了
        }
    }
    #endregion BaseFunction

    #region Custom Function
    private void Awake() {
        // 初期化
        PosX = 0;
        // 開始時の位置が-でないなら
        if (PosX > 0) {
            // 開始時の位置がかわらない場合もあるので、マイナスに修正
            PosX = -PosX;
        }
    }
    /// <summary>
    /// タッチ開始した際の処理
    /// </summary>
    /// <param name="sender">自身のデータ</param>
    /// <param name="e">イベント引数</param>
    private void OnTouchStart(object sender, CustomInputEventArgs e) {
        // 調査対象に対する最大最小タッチ値
        switch (Flick_content) {
            // バナー
            case FlickContent.Banner: {
                    // Banner accepts touches with y strictly between 1300 and 1800.
                    Max_TouchPosY = 1800;
                    // The lower bound is exclusive, so y = 1300 itself falls outside the band.
                    Min_TouchPosY = 1300;
                }
                // Each enum value sets both bounds before the band check below.
                break;

            // 章 
            case FlickContent.Chapter: {
                    // Chapter accepts touches with y strictly between 300 and 1600.
                    Max_TouchPosY = 1600;
                    // Lower bound of the chapter band.
                    Min_TouchPosY = 300;
                }
                // The finished-chapter case below uses the same band.
                break;

            // 章の読了
            case FlickContent.Fnish_Chapter: {
                    // Same band as Chapter, 300 to 1600 exclusive.
                    Max_TouchPosY = 1600;
                    // Lower bound for the finished-chapter band.
                    Min_TouchPosY = 300;
                }
                // After the switch, both bounds are set for the band check.
                break;
        }
        // 上下のタッチ範囲内なら
        if (e.Input.ScreenPosition.y < Max_TouchPosY && e.Input.ScreenPosition.y > Min_TouchPosY) {
            // Both comparisons are strict. A touch at y = 1000 counts for Chapter but not for
            // Banner.
            Touch_Area_flg = true;
        }
        // 範囲外なら
        else {
            // The flag is cleared so that a flick begun outside the band moves nothing.
            Touch_Area_flg = false;
        }
    }

    /// <summary>
    /// スクロール画像の左右スクロール取得
    /// </summary>
    private void OnFlickComplete(object sender,FlickEventArgs e) {
        // 触れるエリアなら
        if (Touch_Area_flg) {
            // 左右の表示データを取得
            switch (e.Direction) {

                // A right flick goes back one page, the same as LeftMoveBtn, and does nothing on
                // page 0.
                case FlickEventArgs.Direction4.Right: {
                        // 1枚目以上なら
                        if (ContentNowNumber > 0) {
                            // 現在の枚数を減らす
                            ContentNowNumber--;
                            // 移動アニメーション開始
                            Animation_Start();
                        }
                    }
                    // Ends the right-flick case. Up and down flicks match no case and are ignored.
                    break;

                // A left flick goes forward one page, the same as RightMoveBtn. On
                // ContentMaxNumber it does nothing.
                case FlickEventArgs.Direction4.Left: {
                        // 現在の枚数が、最大枚数より小さいなら
                        if (ContentNowNumber < ContentMaxNumber) {
                            // 現在の枚数を増やす
                            ContentNowNumber++;
                            // 移動アニメーション開始
                            Animation_Start();
                        }
                    }
                    // Ends the left-flick case. The page index has already moved before the tween
                    // starts.
                    break;
            }
        }
    }

    /// <summary>
    /// 移動アニメーションを開始する
    /// </summary>
    private void Animation_Start() {
        // 印の色を変更する
        MarksObj.GetComponent<MarkCtr>().ChangeImg(ContentNowNumber.ToString());
        // 枚数が初期状態以外なら
        if (ContentNowNumber != 0) {
            // コンテンツの位置を移動
            PosX = Move * ContentNowNumber + 1 + Zero_Position;
            // 移動させるとの情報を作成
            iTween.MoveTo(gameObject, iTween.Hash(
                    "x", PosX,
                    "isLocal", true,
                    "easeType", iTween.EaseType.easeOutQuart
                ));
        }
        // 初期状態なら
        else {
            // 0位置に移動
            iTween.MoveTo(gameObject, iTween.Hash(
                "x", Zero_Position,
                "isLocal", true,
                "easeType", iTween.EaseType.easeOutQuart
            ));
        }
    }
    #endregion Custom Function

    #region Publick Function

    /// <summary>
    /// デフォルトポジションの設定
    /// </summary>
    public void SetDefaultPosition() {
        // 印の色を変更する
        MarksObj.GetComponent<MarkCtr>().ChangeImg(ContentNowNumber.ToString());
        // 枚数が初期状態以外なら
        if (ContentNowNumber != 0) {
            // コンテンツの位置を移動
            PosX = Move * ContentNowNumber + 1 + Zero_Position;
            // 指定位置に配置
            gameObject.GetComponent<RectTransform>().localPosition = new Vector3(PosX, 0, 0);
        }
        // 初期状態なら
        else {
            // 0位置に移動
            gameObject.GetComponent<RectTransform>().localPosition = new Vector3(Zero_Position, 0, 0);
        }
    }
    #endregion Publick Function
    #region Public Button Function
    /// <summary>
    /// 左に移動するボタンを押した際の処理
    /// </summary>
    public void LeftMoveBtn() {
        // 枚数が0以上なら
        if (ContentNowNumber > 0) {
            // 現在の枚数を減らす
            ContentNowNumber--;
            // 移動アニメーションを開始
            Animation_Start();
        }
    }

    /// <summary>
    /// 右に移動するボタンを押した際の処理
    /// </summary>
    public void RightMoveBtn() {
        // 現在の枚数が最大数未満なら
        if (ContentNowNumber < ContentMaxNumber) {
            // 現在の枚数を増やす
            ContentNowNumber++;
            // 移動アニメーションを開始
            Animation_Start();
        }
    }
    #endregion Public Buton Function
}
