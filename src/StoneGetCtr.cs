/*
 * Shows a stone reward popup. Callers set the static Get_Honey_Stone_Cnt before opening it, and
 * Awake shows the reward and the current held count. Receive removes the button, plays two
 * animations and starts ItemCountUp. After 1 second that coroutine shows the old count plus the
 * reward. After another 0.5 seconds it refreshes any open shop and the first matching page, then
 * destroys this popup and any SubShop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoneGetCtr : MonoBehaviour
{
	public static int Get_Honey_Stone_Cnt;
	public Text Get_Honey_Stone_Text;
	public Text My_Honey_Stone_Cnt;
	public GameObject AnimObj;
	public GameObject AnimObj2;

	private Animation GetAnim;
	private Animation GetAnim2;

	private void Awake()
	{
		// テキストの2行目に所持数をプラスしていく
		Get_Honey_Stone_Text.text = GameData.UI_Label("shop_stone") + "×" + Get_Honey_Stone_Cnt.ToString();

		GetAnim = AnimObj.GetComponent<Animation>();
		GetAnim2 = AnimObj2.GetComponent<Animation>();

		// 0 + ストーン
		My_Honey_Stone_Cnt.text = GameData.Honey_Stone.ToString();
	}

	//-----------------------------------------------------
	// 時間で数値をあげていく
	IEnumerator ItemCountUp()
	{
		yield return new WaitForSeconds(1);

		// For example, a reward of 5 with 20 held shows 25. GameData.Honey_Stone itself is not
		// changed here; the page refreshes reload the counts.
		int total = Get_Honey_Stone_Cnt + GameData.Honey_Stone;
		My_Honey_Stone_Cnt.text = total.ToString();

		yield return new WaitForSeconds(0.5f);

		// リフレッシュ
		if (GameObject.Find("MainCanvas/Shop"))
		{
			GameObject.Find("MainCanvas/Shop").GetComponent<ShopPageCtr>().GetUserItems();
		}
		else if (GameObject.Find("SubCanvas/Shop"))
		{
			GameObject.Find("SubCanvas/Shop").GetComponent<ShopPageCtr>().GetUserItems();
		}

		UpdateItems();
	}

	//-----------------------------------------------------
	// ページを更新
	private void UpdateItems()
	{
		// Checks its own object first, then pages found by path, and refreshes only the first
		// match. The novel page refreshes both of its controllers.
		if (this.gameObject.GetComponent<ShopPageCtr>())
		{
			this.gameObject.GetComponent<ShopPageCtr>().GetUserItems();
		}
		else if(this.gameObject.GetComponent<SubShopCtr>())
		{
			this.gameObject.GetComponent<SubShopCtr>().GetUserItems();
		}
		else if (GameObject.Find("MainCanvas/MyPage"))
		{
			GameObject.Find("MainCanvas/MyPage").GetComponent<MyPageManager>().PushUserItem();
		}
		else if (GameObject.Find("NovelPage"))
		{
			GameObject.Find("NovelPage").GetComponent<NovelExScenarioCtr>().GetUserItems();
			GameObject.Find("NovelPage").GetComponent<NovelChoiceCtr>().GetUserItems();
		}

		DestroyCtr();
	}

	//-----------------------------------------------------
	// ページを削除
	private void DestroyCtr()
	{
		if (GameObject.Find("SubCanvas/SubShop"))
		{
			Destroy(GameObject.Find("SubCanvas/SubShop"));
		}

		Destroy(this.gameObject);
	}

	//-----------------------------------------------------
	// 受け取るボタンが押された時
	public void OnClickReceiveBtn()
	{
		// Removing the Button component stops a second tap from starting the coroutine again.
		Destroy(this.gameObject.transform.Find("ReceiveBtn").GetComponent<Button>());
		GetAnim.Play("GetStone");
		GetAnim2.Play("ReceiveStone");
		// The coroutine is started by its name as a string, so the method name must stay
		// ItemCountUp.
		StartCoroutine("ItemCountUp");
	}
}
