/*
 * Shows the ticket reward popup. When Receive is pressed, it plays the animations, shows the new
 * total, refreshes whichever screen holds the item counts, and then closes itself and any SubShop
 * popup. Get_Tickt_Cnt is static and must be set before the prefab is created, because Awake reads
 * it straight away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TicketGetCtr : MonoBehaviour
{
    public static int Get_Tickt_Cnt;
    public Text Get_Ticket_Text;
    public Text My_Tikcket_Cnt;
    public GameObject AnimObj;
    public GameObject AnimObj2;
    Animation GetAnim;
    Animation GetAnim2;

    void Awake()
    {
        Get_Ticket_Text.text = GameData.UI_Label("shop_ticket") + "×" + Get_Tickt_Cnt.ToString();

        GetAnim = AnimObj.GetComponent<Animation>();
        GetAnim2 = AnimObj2.GetComponent<Animation>();
        // Shows the cached count before the reward. The later total adds the reward to this same
        // cached value and does not write it back to GameData.
        My_Tikcket_Cnt.text = GameData.Honey_Ticket.ToString();
    }

    IEnumerator ItemCountUp()
    {
        yield return new WaitForSeconds(1f);
        int total = Get_Tickt_Cnt + GameData.Honey_Ticket;
        My_Tikcket_Cnt.text = total.ToString();

        yield return new WaitForSeconds(0.5f);
        // The refresh runs after the 1.5-second wait so the animations play first. MainCanvas/Shop
        // is tried before SubCanvas/Shop.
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

    void UpdateItems()
    {
        // Only the first matching target is refreshed, and the first two checks look at this
        // popup's own GameObject.
        if (gameObject.GetComponent<ShopPageCtr>())
        {
            gameObject.GetComponent<ShopPageCtr>().GetUserItems();
        }
        else if (gameObject.GetComponent<SubShopCtr>())
        {
            gameObject.GetComponent<SubShopCtr>().GetUserItems();
        }
        else if (GameObject.Find("MainCanvas/MyPage"))
        {
            GameObject.Find("MainCanvas/MyPage").GetComponent<MyPageManager>().PushUserItem();
        }
        else if (GameObject.Find("SubCanvas/FinishChapter"))
        {
            GameObject.Find("FinishChapter").GetComponent<FinishChapterCtr>().GetUserItems();
        }
        DestroyCtr();
    }

    void DestroyCtr()
    {
        if (GameObject.Find("SubCanvas/SubShop"))
        {
            Destroy(GameObject.Find("SubCanvas/SubShop"));
        }

        Destroy(this.gameObject);
    }

    public void OnClickReceiveBtn()
    {
        // Removing the Button component stops a second tap from starting the sequence again.
        Destroy(gameObject.transform.Find("ReceiveBtn").GetComponent<Button>());
        GetAnim.Play("GetTicket");
        GetAnim2.Play("ReceiveTicket");
        StartCoroutine("ItemCountUp");
    }
}
