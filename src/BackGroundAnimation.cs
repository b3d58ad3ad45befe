/*
 * Moves a UI element each frame by Speed, which is negative by default and not scaled by frame
 * time. Once its anchored y drops below -1345 it jumps back to y 1325 with x reset to 0, so the
 * background loops.
 */
using UnityEngine;

public class BackGroundAnimation : MonoBehaviour
{
	private RectTransform RectTrans;

	public float Speed = -0.01f;

	//***********************************************
	// 初期化設定
	void Start()
	{
		RectTrans = this.gameObject.GetComponent<RectTransform>();		
	}

	//***********************************************
	// 更新処理
	void Update()
	{
		RectTrans.Translate(0, Speed, 0);

		if (RectTrans.anchoredPosition.y < -1345)
		{
			RectTrans.anchoredPosition = new Vector2(0.0f, 1325.0f);
		}		
	}
}
