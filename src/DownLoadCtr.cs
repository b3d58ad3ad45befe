/*
 * Shows a download progress popup. Other code sets Now_DL_Cnt and Max_Dl_Cnt, and Update redraws
 * the slider and text only when Now_DL_Cnt differs from the last value it saw. Awake fills any
 * missing UI references by child path and plays a scale-in tween.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownLoadCtr : MonoBehaviour
{
	public int Now_DL_Cnt;
	public int Max_Dl_Cnt;
	public float percent;
	public Slider Progress_Bar;
	public Text Progress_Text;

	private int now_dl_cnt;

	private void Awake()
	{		
		NullCheck();

		// ポップアップのアニメーション
		iTween.ScaleFrom(this.gameObject, iTween.Hash("x", 0.75f, "y", 0.75f, "time", 0.5f, "easeType", iTween.EaseType.easeOutBack));
	}

	private void Start()
	{
		// Takes a snapshot of the starting count, so nothing is redrawn until the count changes.
		now_dl_cnt = Now_DL_Cnt;
		Progress_Bar.value = 0;
	}

	private void Update()
	{
		if (now_dl_cnt != Now_DL_Cnt)
		{
			if (Now_DL_Cnt <= Max_Dl_Cnt)
			{
				// Percent is on a 0 to 100 scale, and the float cast avoids integer division. For
				// example, 3 of 8 gives 37.5, shown as "Download...37.5%".
				percent = Now_DL_Cnt / (float)Max_Dl_Cnt * 100;
				Debug.LogFormat("{0} = {1} / {2} *100", percent, Now_DL_Cnt, Max_Dl_Cnt);
				Progress_Bar.value = percent;
				Progress_Text.text = "Download..." + percent.ToString() + "%";
				now_dl_cnt = Now_DL_Cnt;
			}
			else
			{
				// Only a count above Max_Dl_Cnt reaches this branch. A count equal to the max
				// still shows "Download...100%" through the branch above.
				Debug.Log("DL100%");
				Progress_Bar.value = 100;
				now_dl_cnt = Now_DL_Cnt;
				Progress_Text.text = "Complete";
			}
		}
	}

	//-------------------------------------------------------------
	// Null チェック
	private void NullCheck()
	{
		if (Progress_Bar == null)
		{
			Progress_Bar = this.gameObject.transform.Find("Progress/ProgressBar").GetComponent<Slider>();
		}

		if (Progress_Text == null)
		{
			Progress_Text = this.gameObject.transform.Find("Progress/ProgressText").GetComponent<Text>();
		}
	}

	// インターネット接続確認
	private void InternetCheck()
	{
		switch (Application.internetReachability)
		{
			case NetworkReachability.NotReachable:
				Debug.Log("ネットワークには到達不可");
				break;
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				Debug.Log("キャリアデータネットワーク経由で到達可能");
				break;
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				Debug.Log("Wifiまたはケーブル経由で到達可能");
				break;
		}
	}

}
