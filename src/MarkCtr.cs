/*
 * Marks the selected page. ChangeImg gives On_Spr to each direct child whose name equals the given
 * string, and Off_Spr to all the others.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarkCtr : MonoBehaviour {
    #region Save Variable
    /// <summary>
    /// Each direct child needs an Image component, because every child gets one of these two
    /// sprites.
    /// </summary>
    public Sprite On_Spr, Off_Spr;    // イメージ情報
    #endregion Save Variable

    #region Custom Functipn
    /// <summary>
    /// 印の画像を変える処理
    /// </summary>
    /// <param name="On_Number">選択中にする印の番号</param>
    public void ChangeImg(string On_Number) {
        // 子要素のオブジェクトを取得
        foreach(Transform MarkTrns in gameObject.transform) {
            // 対象の子要素
            if (MarkTrns.name == On_Number) {
                // スプライトを差し替える
                MarkTrns.GetComponent<Image>().sprite = On_Spr;
            }
            // そうでなければ
            else {
                // スプライトを差し替える
                MarkTrns.GetComponent<Image>().sprite = Off_Spr;
            }
        }
    }
    #endregion Custom Functipn
}
