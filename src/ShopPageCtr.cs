/*
 * Drives a shop page with two categories, stones and tickets, and only one category is visible at
 * a time. Start asks the server for the user's item counts and then opens a category chosen by the
 * static HoneyStone_flg. CreateHoneyStone and CreateHoneyTicket receive item lists, which
 * ShopPurchaseCtr passes in from its shop callback. For each google_play entry they clone a hidden
 * template card, then destroy that template. The close button either returns the main canvas to
 * MyPage or destroys this page, depending on which canvas holds it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopPageCtr : MonoBehaviour
{
    /// <summary>
    /// Read only in Start: false opens the ticket category, true the stone category.
    /// </summary>
    public static bool HoneyStone_flg;
    
    public GameObject Category_HoneyStone_Btn;
    public GameObject Category_ScenarioTicket_Btn;

    public GameObject StoneBox;
    public GameObject TicketBox;

    public Sprite Off_Category;
    public Sprite On_Stone;
    public Sprite On_Ticket;

    public GameObject HoneyStone_Shop;
    public GameObject ScenarioTicket_Shop;

    public GameObject HoneyStone_TempleteObj;
    public GameObject HoneyTicket_TempleteObj;

    public Transform HoneyStone_Trns;
    public Transform HoneyTicket_Trns;

    public Text Honey_Stone_Cnt_Text;
    public Text Honey_Ticket_Cnt_Text;


    /// <summary>
    /// Chooses which template, parent and thumbnail set ContentCreate uses.
    /// </summary>
    private enum ItemType
    {
        HoneyStone,
        HoneyTicket
    }

    void Start()
    {
        GetUserItems();
        if (HoneyStone_flg == false)
        {
            OnClickTicketCategoryBtn();
        }
        else
        {
            OnClickStoneCategoryBtn();
        }
    }


    /// <summary>
    /// 蜜ガチャのアイテムを作る
    /// </summary>
    /// <param name="Honey_Stone_json"></param>
    public void CreateHoneyStone(JSONObject Honey_Stone_json)
    {
        // Only entries whose store string contains "google_play" get a card; app_store entries and
        // entries for any other store are passed over alike.
        foreach (var LoopJson in Honey_Stone_json.list)
        {
            if (LoopJson["store"].str.Contains("google_play"))
            {
                ContentCreate(ItemType.HoneyStone, LoopJson);
            }
            else if (LoopJson["store"].str.Contains("app_store"))
            {
                    continue;
            }
        }

        // After this call the stone template is gone, so ContentCreate can no longer clone stones;
        // the method runs once per page.
        Destroy(HoneyStone_TempleteObj);
    }

    public void CreateHoneyTicket(JSONObject Honey_Ticket_json)
    {
        foreach (var LoopJson in Honey_Ticket_json.list)
        {
            if (LoopJson["store"].str.Contains("google_play"))
            {
                ContentCreate(ItemType.HoneyTicket, LoopJson);
            }
            else if (LoopJson["store"].str.Contains("app_store"))
            {
                continue;
            }
        }
        // Same rule as for stones: after this call no more ticket cards can be cloned.
        Destroy(HoneyTicket_TempleteObj);
    }

    private void ContentCreate(ItemType type, JSONObject json)
    {
        switch (type)
        {
            case ItemType.HoneyStone:
                // Passing false to SetParent keeps the clone's local layout values, so it fits
                // under the list parent the way the template was designed.
                var HoneyStoneObj = Instantiate(HoneyStone_TempleteObj);
                HoneyStoneObj.transform.SetParent(HoneyStone_Trns, false);
                // The card is named by its product id, and ShopPurchaseCtr.Purchase takes the
                // product id from the name of the object it is given.
                HoneyStoneObj.name = json["product_id"].str;
                HoneyStoneObj.transform.Find("DiscriBox/ItemNameText").GetComponent<Text>().text = GameData.UnEscape(json["name"].str);
                // The numbers are floats from JSON, so a value of 20 shows as "×20" and a price of
                // 120 as "¥120".
                HoneyStoneObj.transform.Find("DiscriBox/Marks/ValueText").GetComponent<Text>().text = "×" + json["value"].n.ToString();
                HoneyStoneObj.transform.Find("PriceBtn/PriceText").GetComponent<Text>().text = "¥" + json["price"].n.ToString();
                // Only the four known ids get a thumbnail; any other id keeps the template's
                // picture.
                switch (json["product_id"].str)
                {
                    case "honey_stone_20":
                        // The sprite is cut from the 272×388 area at the texture's origin, with
                        // its pivot at the bottom-left corner.
                        HoneyStoneObj.transform.Find("Thum").GetComponent<Image>().sprite = Sprite.Create((Texture2D)Resources.Load("Image/Parts/shop/shop_stone_small1"), new Rect(0, 0, 272, 388), Vector2.zero);
                        break;
                    case "honey_stone_40":
                        HoneyStoneObj.transform.Find("Thum").GetComponent<Image>().sprite = Sprite.Create((Texture2D)Resources.Load("Image/Parts/shop/shop_stone_small3"), new Rect(0, 0, 272, 388), Vector2.zero);
                        // Only the 40 pack turns on the extra label under its thumbnail.
                        HoneyStoneObj.transform.Find("Thum/Text").gameObject.SetActive(true);
                        break;
                    case "honey_stone_100":
                        HoneyStoneObj.transform.Find("Thum").GetComponent<Image>().sprite = Sprite.Create((Texture2D)Resources.Load("Image/Parts/shop/shop_stone_small5"), new Rect(0, 0, 272, 388), Vector2.zero);
                        break;
                    case "honey_stone_250":
                        HoneyStoneObj.transform.Find("Thum").GetComponent<Image>().sprite = Sprite.Create((Texture2D)Resources.Load("Image/Parts/shop/shop_stone_small10"), new Rect(0, 0, 272, 388), Vector2.zero);
                        break;
                }
                // The clone is switched on, so a hidden template still yields visible cards.
                HoneyStoneObj.SetActive(true);
                break;
            case ItemType.HoneyTicket:
                var HoneyTicketObj = Instantiate(HoneyTicket_TempleteObj);
                HoneyTicketObj.transform.SetParent(HoneyTicket_Trns, false);
                HoneyTicketObj.name = json["product_id"].str;
                HoneyTicketObj.transform.Find("DiscriBox/ItemNameText").GetComponent<Text>().text = GameData.UnEscape(json["name"].str);
                HoneyTicketObj.transform.Find("DiscriBox/Marks/ValueText").GetComponent<Text>().text = "×" + json["value"].n.ToString();
                HoneyTicketObj.transform.Find("PriceBtn/PriceText").GetComponent<Text>().text = "¥" + json["price"].n.ToString();
                // Same thumbnail rule as for stones; unknown ticket ids keep the template picture.
                switch (json["product_id"].str)
                {
                    case "honey_ticket_1":
                        HoneyTicketObj.transform.Find("Thum").GetComponent<Image>().sprite = Sprite.Create((Texture2D)Resources.Load("Image/Parts/shop/shop_ticket_small1"), new Rect(0, 0, 272, 388), Vector2.zero);
                        break;
                    case "honey_ticket_3":
                        HoneyTicketObj.transform.Find("Thum").GetComponent<Image>().sprite = Sprite.Create((Texture2D)Resources.Load("Image/Parts/shop/shop_ticket_small3"), new Rect(0, 0, 272, 388), Vector2.zero);
                        // Only the 3 ticket pack turns on the extra label.
                        HoneyTicketObj.transform.Find("Thum/Text").gameObject.SetActive(true);
                        break;
                    case "honey_ticket_5":
                        HoneyTicketObj.transform.Find("Thum").GetComponent<Image>().sprite = Sprite.Create((Texture2D)Resources.Load("Image/Parts/shop/shop_ticket_small5"), new Rect(0, 0, 272, 388), Vector2.zero);
                        break;
                    case "honey_ticket_10":
                        HoneyTicketObj.transform.Find("Thum").GetComponent<Image>().sprite = Sprite.Create((Texture2D)Resources.Load("Image/Parts/shop/shop_ticket_small10"), new Rect(0, 0, 272, 388), Vector2.zero);
                        break;
                }
                HoneyTicketObj.SetActive(true);
                break;
        }
    }
    public void OnClickClosetBtn()
    {
        // The name of the parent canvas decides how the page closes; under any other parent the
        // button does nothing.
        if (gameObject.transform.parent.name == "MainCanvas")
        {
            GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>()
                .CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, false, false, FadeCanvasCtr.Popup.None);
        }
        else if (gameObject.transform.parent.name == "SubCanvas")
        {
            // Opened as a popup under SubCanvas, the page just removes itself.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 蜜ボタン押下
    /// </summary>
    public void OnClickStoneCategoryBtn()
    {
        //ボタン画像変更
        Category_HoneyStone_Btn.GetComponent<Image>().sprite = On_Stone;
        // The two category buttons always switch sprites as a pair, so exactly one shows as
        // selected.
        Category_ScenarioTicket_Btn.GetComponent<Image>().sprite = Off_Category;

        //ショップ出し分け
        ScenarioTicket_Shop.SetActive(false);
        // The shop list and the count box of the other category are hidden together with the shop
        // list and count box shown here.
        TicketBox.SetActive(false);
        HoneyStone_Shop.SetActive(true);
        StoneBox.SetActive(true);
    }

    /// <summary>
    /// チケットボタン押下
    /// </summary>
    public void OnClickTicketCategoryBtn()
    {
        //ボタン画像変更
        Category_ScenarioTicket_Btn.GetComponent<Image>().sprite = On_Ticket;
        Category_HoneyStone_Btn.GetComponent<Image>().sprite = Off_Category;

        //ショップ出し分け
        ScenarioTicket_Shop.SetActive(true);
        TicketBox.SetActive(true);
        HoneyStone_Shop.SetActive(false);
        StoneBox.SetActive(false);
    }

    /// <summary>
    /// ユーザー所持アイテムの取得
    /// </summary>
    public void GetUserItems()
    {
        // Each request gets its own new GameObject that hosts the ServerRequestCtr.
        var API = new GameObject("Users_API");
        var API_RequestCtr = API.AddComponent<ServerRequestCtr>();
        API_RequestCtr.ApiCallback += CallBackUserItemAPI;
        WWWForm form = new WWWForm();
        // A GET with an empty form, the saved access token and no path suffix; the answer arrives
        // later in CallBackUserItemAPI.
        API_RequestCtr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.users_self_items, form, GameData.Access_Token, string.Empty, true);
    }
    private void CallBackUserItemAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        // A null json is treated as a failed request, and the stored and shown counts stay as they
        // were.
        if (json != null)
        {
            // The float total_count values are cast to int and stored in GameData before the
            // labels are refreshed from it.
            GameData.Honey_Stone = (int)json["data"]["user"]["honey_stone"]["total_count"].n;
            GameData.Honey_Ticket = (int)json["data"]["user"]["ticket"]["total_count"].n;
            Honey_Stone_Cnt_Text.text = GameData.Honey_Stone.ToString();
            Honey_Ticket_Cnt_Text.text = GameData.Honey_Ticket.ToString();
        }
    }
}
