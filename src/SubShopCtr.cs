/*
 * Drives a small purchase popup whose mode and product come from static fields that callers set
 * before it is spawned. On Awake it fetches the item catalogue and passes it to the
 * SubShopPurchaseCtr on the same object, which sets up the store. It then fills the name and price
 * labels for the product whose id equals Product_ID. Next it fetches the user's honey stone and
 * ticket totals and stores them in GameData, and only after that shows the panels that fit
 * BuyItemType. Its buttons either close the popup or swap it for the full shop on the stone or
 * ticket tab.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SubShopCtr : MonoBehaviour
{
    public enum ItemType
    {
        Choice,
        Honey_Stone,
        Honey_Ticket,
    }

    /// <summary>
    /// Static state read when the popup is built. BuyItemType picks the panels and the catalogue
    /// list, Product_ID picks the row shown, and the Choice_ fields fill the Choice panel text.
    /// </summary>
    public static ItemType BuyItemType;
    public static string Product_ID;
    public static string Choice_Main_Text;
    public static int Choice_Stone_Cnt;

    public GameObject ChoiceObj;
    public GameObject StoneShopObj;
    public GameObject TicketShopObj;

    public GameObject StoneContentObj;
    public GameObject TicketContentObj;
    MessageCanvasCtr Message_Ctr;
    SubCanvasCtr Sub_Canvas_Ctr;

    void Awake()
    {
        Message_Ctr = GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>();
        Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
        GetShopContent();
    }

    /// <summary>
    /// Visibility is set only from CallBackUserItemAPI, so until both requests succeed the panels
    /// stay as the prefab left them. Choice and Honey_Stone both show the stone panels and differ
    /// only in the Choice panel; Honey_Ticket shows only the ticket panels.
    /// </summary>
    void AcitveCtr()
    {
        switch (BuyItemType)
        {
            //ライフ不足
            case ItemType.Choice:
                ChoiceObj.SetActive(true);
                StoneShopObj.SetActive(true);
                StoneContentObj.SetActive(true);
                TicketShopObj.SetActive(false);
                TicketContentObj.SetActive(false);
                break;

            //ハニーストーン購入
            case ItemType.Honey_Stone:
                ChoiceObj.SetActive(false);
                StoneShopObj.SetActive(true);
                StoneContentObj.SetActive(true);
                TicketShopObj.SetActive(false);
                TicketContentObj.SetActive(false);
                break;

            //ハニーチケット購入
            case ItemType.Honey_Ticket:
                ChoiceObj.SetActive(false);
                StoneShopObj.SetActive(false);
                StoneContentObj.SetActive(false);
                TicketShopObj.SetActive(true);
                TicketContentObj.SetActive(true);
                break;
        }
    }

    public void OnClickCloseBtn()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Each shop button opens the full shop popup on its own tab before this one closes.
    /// </summary>
    public void OnClickStoneShopBtn()
    {
        ShopPageCtr.HoneyStone_flg = true;
        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.Shop);

        Destroy(this.gameObject);
    }

    public void OnClickTicketShopBtn()
    {
        ShopPageCtr.HoneyStone_flg = false;
        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.Shop);

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Each request gets its own new GameObject. The reply comes back through CallBackShopAPI,
    /// which chains into GetUserItems.
    /// </summary>
    void GetShopContent()
    {
        GameObject _obj = new GameObject("Shop_API");
        ServerRequestCtr api_Ctr = _obj.AddComponent<ServerRequestCtr>();
        api_Ctr.ApiCallback += CallBackShopAPI;

        WWWForm _form = new WWWForm();
        api_Ctr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.items, _form, GameData.Access_Token, string.Empty, true);
    }

    /// <summary>
    /// Public so other popups such as TicketGetCtr can refresh the counts after a purchase. Each
    /// successful reply also reruns AcitveCtr through the callback.
    /// </summary>
    public void GetUserItems()
    {
        GameObject _obj = new GameObject("Users_API");
        ServerRequestCtr api_Ctr = _obj.AddComponent<ServerRequestCtr>();
        api_Ctr.ApiCallback += CallBackUserItemAPI;

        WWWForm _form = new WWWForm();
        api_Ctr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.users_self_items, _form, GameData.Access_Token, string.Empty, true);
    }

    void CallBackShopAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        // A null response ends the chain here, so no store setup, label filling or user-item
        // request happens.
        if (json != null)
        {
            // The purchase component must be on this same GameObject. It receives the whole
            // catalogue, and Initialize registers every listed stone and ticket product with Unity
            // IAP.
            gameObject.GetComponent<SubShopPurchaseCtr>().Shop_json = json;
            gameObject.GetComponent<SubShopPurchaseCtr>().Initialize();

            switch (BuyItemType)
            {
                case ItemType.Choice:
                    // Every row is scanned without a break, so if two rows share Product_ID the
                    // last one's labels win; with no match the labels keep their prefab text.
                    // Example: a row with value 40 and price 480 gives "×40" and "¥480".
                    foreach (JSONObject item in json["data"]["items"]["honey_stones"].list)
                    {
                        if (Product_ID == item["product_id"].str)
                        {
                            StoneContentObj.transform.Find("DiscriBox/ItemName").GetComponent<Text>().text = item["name"].str;
                            StoneContentObj.transform.Find("DiscriBox/Text").GetComponent<Text>().text = "×" + item["value"].n.ToString();
                            StoneContentObj.transform.Find("PurcahseBtn/Text").GetComponent<Text>().text = "¥" + item["price"].n.ToString();
                        }
                    }
                    // The Choice panel's text and stone count come from the static fields, not
                    // from the server response.
                    ChoiceObj.transform.Find("ChoiceText").GetComponent<Text>().text = GameData.UnEscape(Choice_Main_Text);
                    ChoiceObj.transform.Find("StoneCntText").GetComponent<Text>().text = Choice_Stone_Cnt.ToString();
                    break;
                case ItemType.Honey_Stone:
                    foreach (JSONObject item in json["data"]["items"]["honey_stones"].list)
                    {
                        if (Product_ID == item["product_id"].str)
                        {
                            StoneContentObj.transform.Find("DiscriBox/ItemName").GetComponent<Text>().text = GameData.UnEscape(item["name"].str);
                            StoneContentObj.transform.Find("DiscriBox/Text").GetComponent<Text>().text = "×" + item["value"].n.ToString();
                            StoneContentObj.transform.Find("PurcahseBtn/Text").GetComponent<Text>().text = "¥" + item["price"].n.ToString();
                        }
                    }
                    break;

                case ItemType.Honey_Ticket:
                    foreach (JSONObject item in json["data"]["items"]["honey_tickets"].list)
                    {
                        if (Product_ID == item["product_id"].str)
                        {
                            TicketContentObj.transform.Find("DiscriBox/ItemName").GetComponent<Text>().text = GameData.UnEscape(item["name"].str);
                            TicketContentObj.transform.Find("DiscriBox/Text").GetComponent<Text>().text = "×" + item["value"].n.ToString();
                            TicketContentObj.transform.Find("PurcahseBtn/Text").GetComponent<Text>().text = "¥" + item["price"].n.ToString();
                        }
                    }
                    break;

                default:
                    break;
            }

            GetUserItems();
        }
    }

    void CallBackUserItemAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            // The server totals overwrite the cached GameData counts, truncated to int.
            // TicketGetCtr later reads the ticket count as its starting figure.
            GameData.Honey_Stone = (int)json["data"]["user"]["honey_stone"]["total_count"].n;
            GameData.Honey_Ticket = (int)json["data"]["user"]["ticket"]["total_count"].n;

            StoneShopObj.transform.Find("Text").GetComponent<Text>().text = GameData.Honey_Stone.ToString();
            TicketShopObj.transform.Find("Text").GetComponent<Text>().text = GameData.Honey_Ticket.ToString();
            AcitveCtr();
        }
    }
}
