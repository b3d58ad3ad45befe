/*
 * Shows touch particles at the pointer. Start makes one instance of each prefab and stops both. A
 * touch start moves both to the pointer and plays the click effect. Each drag event moves the drag
 * effect and plays it. A touch end stops both.
 */
using UnityEngine;

using naichilab.InputEvents;
using naichilab;

/// <summary>
/// Works with the naichilab TouchManager events.
/// </summary>
public class TapEffectCtr : MonoBehaviour {
    #region Serialize
    // エディター上でパーティクルを設定
    [SerializeField]
    private GameObject CLICK_PARTICLE;      // クリックしたの際のエフェクト情報
    /// <summary>
    /// Prefab for the drag effect, instantiated once in Start.
    /// </summary>
    [SerializeField]
    private GameObject DRAG_PARTICLE;       // ドラッグした際のエフェクト情報
    #endregion Serialize

    #region Save Variable
    /// <summary>
    /// Single click instance that is moved and replayed for each touch.
    /// </summary>
    private GameObject m_ClickParticle;         // クリックした際のエフェクト情報
    /// <summary>
    /// Single drag instance that follows the pointer.
    /// </summary>
    private GameObject m_DragParticle;          // ドラッグした際のエフェクト情報
    /// <summary>
    /// Cached so the handlers do not have to look it up on every event.
    /// </summary>
    private ParticleSystem m_ClickParticleSystem;   // クリック時のエフェクト情報
    /// <summary>
    /// Cached for Play and Stop on every drag and touch end.
    /// </summary>
    private ParticleSystem m_DragParticleSystem;    // ドラッグ時のエフェクト情報
    #endregion Save Variable

    #region BaseFunction
    /// <summary>
    /// 開始時の親クラスで行われている処理
    /// </summary>
    private void Start() {
        // パーティクルを生成
        m_ClickParticle = GameObject.Instantiate(CLICK_PARTICLE);
        // パーティクルを生成
        m_DragParticle = GameObject.Instantiate(DRAG_PARTICLE);
        
        // エフェクト情報取得
        m_ClickParticleSystem = m_ClickParticle.GetComponent<ParticleSystem>();
        // エフェクト情報取得
        m_DragParticleSystem = m_DragParticle.GetComponent<ParticleSystem>();

        // 開始時にエフェクトが移動しないように停止しておく
        m_ClickParticleSystem.Stop();
        // Stopped right after creation, so nothing plays until the first touch.
        m_DragParticleSystem.Stop();
    }

    /// <summary>
    /// 初回アクティブ時の親クラスで行われている処理
    /// 今回はタッチ処理の割り当て
    /// </summary>
    private void OnEnable() {
        // Attached on enable, matching the removal in OnDisable.
        TouchManager.Instance.TouchStart += OnTouchStart;               // タッチ開始
        // Stops both effects when a touch ends.
        TouchManager.Instance.TouchEnd += OnTouchEnd;                   // タッチ終了
        // Drag events keep moving the drag effect.
        TouchManager.Instance.Drag += OnDrag;                           // ドラック
    }

    /// <summary>
    /// 初回論理削除の際の親クラスで行われている処理
    /// </summary>
    private void OnDisable() {
        // Removed so a disabled object no longer reacts to touches.
        TouchManager.Instance.TouchStart -= OnTouchStart;               // タッチ開始
        // Removal matching the TouchEnd subscription in OnEnable.
        TouchManager.Instance.TouchEnd -= OnTouchEnd;                   // タッチ終了
        // Removal matching the Drag subscription in OnEnable.
        TouchManager.Instance.Drag -= OnDrag;                           // ドラック
    }
    #endregion BaseFunction
    #region PrivateFunction
    /// <summary>
    /// ドラック時の処理
    /// </summary>
    /// <param name="sender">自身のデータ</param>
    /// <param name="e">イベント引数</param>
    private void OnDrag(object sender, CustomInputEventArgs e) {
        // Reads the position from Input.mousePosition rather than from the event arguments.
        Vector3 pos = Input.mousePosition;
        // For ScreenToWorldPoint, z is the distance in front of the camera, so 0 puts the point at
        // the camera's own depth.
        pos.z = 0;
        // Needs a camera tagged MainCamera.
        pos = Camera.main.ScreenToWorldPoint(pos);
        // The drag effect follows every drag event.
        m_DragParticle.transform.position = pos;
        // Play is called on every drag event.
        m_DragParticleSystem.Play();
    }

    /// <summary>
    /// タッチが始まったら
    /// </summary>
    /// <param name="sender">自身のデータ</param>
    /// <param name="e">イベント引数</param>
    private void OnTouchStart(object sender, CustomInputEventArgs e) {

        // Read the same way as in OnDrag.
        Vector3 pos = Input.mousePosition;
        // z is set to 0, as in OnDrag.
        pos.z = 0;
        // Converts the screen point with the main camera.
        pos = Camera.main.ScreenToWorldPoint(pos);
        // The drag effect is also moved here, so a following drag starts at the touch point
        // instead of the last drag spot.
        m_DragParticle.transform.position = pos;
        // Puts the click effect at the touch point.
        m_ClickParticle.transform.position = pos;
        // Only the click effect plays on touch start.
        m_ClickParticleSystem.Play();
    }

    /// <summary>
    /// タッチが終了したら
    /// </summary>
    /// <param name="sender">自身のデータ</param>
    /// <param name="e">イベント引数</param>
    private void OnTouchEnd(object sender, CustomInputEventArgs e) {
        // Both effects are stopped on touch end.
        m_ClickParticleSystem.Stop();
        // The drag effect stops as well.
        m_DragParticleSystem.Stop();
    }
    #endregion PrivateFunction
}
