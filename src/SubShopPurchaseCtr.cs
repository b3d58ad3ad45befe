/*
 * Handles Unity IAP purchases of honey stones and tickets in steps that must run in a fixed order.
 * Initialize registers every catalogue product once SubShopCtr has supplied Shop_json, and
 * OnInitialized stores the controller needed later. Purchase first posts the product id to the
 * orders API; its callback keeps the returned order id and then starts the store purchase. Unity
 * IAP then calls ProcessPurchase, which unpacks the nested receipt and posts it to the orders API
 * under that order id. When that post gets a reply, GetItem opens the stone or ticket reward popup
 * for the product.
 */
using System.Net.Sockets;
using System.Collections.Generic;
using LitJson;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Analytics;

public class SubShopPurchaseCtr : MonoBehaviour, IStoreListener
{
    IStoreController Controller { get; set; }
    IExtensionProvider Extensions { get; set; }

    enum PurchaseItemType
    {
        Honey_Stone,
        Honey_Ticket,
    }

    SubCanvasCtr Sub_Canvas_Ctr;
    public JSONObject Shop_json;
    /// <summary>
    /// Rebuilt by each ProcessPurchase call and read by Post_Android_OrdersAPI. Purchase_Product_ID
    /// and Order_ID likewise carry one purchase from one callback to the next.
    /// </summary>
    Dictionary<string, string> Receipt_Dic;
    string Purchase_Product_ID;
    string Order_ID;

    void Awake()
    {
        Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
    }

    public void Initialize()
    {
        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Rows whose item_type is not one of the three known strings are skipped, so they are
        // never registered with the store. The tickets list below is handled the same way.
        foreach (JSONObject item in Shop_json["data"]["items"]["honey_stones"].list)
        {
            switch (item["item_type"].str)
            {
                case "consumable":
                    builder.AddProduct(item["product_id"].str, ProductType.Consumable);
                    break;

                case "subscription":
                    builder.AddProduct(item["product_id"].str, ProductType.Subscription);
                    break;

                case "nonconsumable":
                    builder.AddProduct(item["product_id"].str, ProductType.NonConsumable);
                    break;

                default:
                    break;
            }
        }

        foreach (JSONObject item in Shop_json["data"]["items"]["honey_tickets"].list)
        {
            switch (item["item_type"].str)
            {
                case "consumable":
                    builder.AddProduct(item["product_id"].str, ProductType.Consumable);
                    break;

                case "subscription":
                    builder.AddProduct(item["product_id"].str, ProductType.Subscription);
                    break;

                case "nonconsumable":
                    builder.AddProduct(item["product_id"].str, ProductType.NonConsumable);
                    break;

                default:
                    break;
            }
        }

        // Initialization is asynchronous; Unity IAP reports back through OnInitialized or
        // OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Controller stays null until this runs, and CallBackTestOrderAPI calls methods on it, so a
    /// purchase needs this to have run first.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {

        Controller = controller;
        Extensions = extensions;
        var onSuccess = new Dictionary<string, object> {
            { "Initialize", true }
        };
        Analytics.CustomEvent("Purchase_Initialize", onSuccess);
        GameObject.Find("FadeCanvas").GetComponent<FadeCanvasCtr>().StartFadeIn();
        // Age_Check is compared with the string "false"; any other value, including null, skips
        // the age verification popup.
        if (GameData.Age_Check == "false")
        {
            GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>().CallSubCanvasPrefab(SubCanvasCtr.SubPopup.AgeVerification);
        }
    }

    /// <summary>
    /// Logs the reason, sends the same analytics event with false, and shows an error popup that
    /// carries the reason text.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log(error);
        var onSuccess = new Dictionary<string, object> {
            { "Initialize", false }
        };
        Analytics.CustomEvent("Purchase_Initialize", onSuccess);
        GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>().ActivePopup(MessageCanvasCtr.MessageType.Error, "課金情報読み込みエラー", error.ToString(), "終了", "お問い合わせ");
    }

    /// <summary>
    /// The product id is taken from the static field on SubShopCtr, so that field must hold the
    /// chosen product before this call.
    /// </summary>
    public void Purchase()
    {
        string product_id = SubShopCtr.Product_ID;
        Purchase_Product_ID = product_id;
        PushTestOrderAPI(product_id);
    }

    /// <summary>
    /// Only logs the product and the reason.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        UnityEngine.Debug.Log("プロダクトID : " + i);
        UnityEngine.Debug.Log(p);
    }

    // Unity IAP の processPurchase コールバック
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // The receipt is unpacked in three layers. The Unity receipt holds Store, TransactionID
        // and Payload; the unescaped Payload holds signature and json; the unescaped json holds
        // the order fields copied below.
        Purchase_Product_ID = e.purchasedProduct.definition.id;
        JSONObject PurchasedReceiptJson_1 = new JSONObject(e.purchasedProduct.receipt);
        string PurchasedReceiptJson_1_decode = GameData.UnEscape(PurchasedReceiptJson_1["Payload"].str);

        JSONObject PurchasedReceiptJson_2 = new JSONObject(PurchasedReceiptJson_1_decode);

        string PurchasedReceiptJson_2_1_decode = GameData.UnEscape(PurchasedReceiptJson_2["json"].str);
        JSONObject PurchasedReceiptJson_2_1 = new JSONObject(PurchasedReceiptJson_2_1_decode);

        Receipt_Dic = new Dictionary<string, string>();
        Receipt_Dic.Add("Store", PurchasedReceiptJson_1["Store"].str);
        Receipt_Dic.Add("TransactionID", PurchasedReceiptJson_1["TransactionID"].str);
        Receipt_Dic.Add("signature", PurchasedReceiptJson_2["signature"].str);
        Receipt_Dic.Add("orderId", PurchasedReceiptJson_2_1["orderId"].str);
        Receipt_Dic.Add("packageName", PurchasedReceiptJson_2_1["packageName"].str);
        Receipt_Dic.Add("productId", PurchasedReceiptJson_2_1["productId"].str);
        Receipt_Dic.Add("purchaseTime", PurchasedReceiptJson_2_1["purchaseTime"].str);
        Receipt_Dic.Add("purchaseState", PurchasedReceiptJson_2_1["purchaseState"].str);
        Receipt_Dic.Add("purchaseToken", PurchasedReceiptJson_2_1["purchaseToken"].str);

        // The signature and purchase token are masked in the log; the other fields are logged in
        // full.
        foreach (KeyValuePair<string, string> kvp in Receipt_Dic)
        {
            Debug.Log(kvp.Key + " : " + (kvp.Key == "signature" || kvp.Key == "purchaseToken" ? "***" : kvp.Value));
        }

        // The order post is asynchronous, so Complete is returned before the server answers. The
        // reward popup appears later, from CallBackOrdersAPI.
        Post_Android_OrdersAPI();

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Maps the eight known product ids to their item kind; any other id, including null, shows
    /// nothing.
    /// </summary>
    void GetItem()
    {
        switch(Purchase_Product_ID)
        {
            case "honey_stone_20":
                PurchaseAnimation(PurchaseItemType.Honey_Stone, "honey_stone_20");
                break;
            case "honey_stone_40":
                PurchaseAnimation(PurchaseItemType.Honey_Stone, "honey_stone_40");
                break;
            case "honey_stone_100":
                PurchaseAnimation(PurchaseItemType.Honey_Stone, "honey_stone_100");
                break;
            case "honey_stone_250":
                PurchaseAnimation(PurchaseItemType.Honey_Stone, "honey_stone_250");
                break;

            case "honey_ticket_1":
                PurchaseAnimation(PurchaseItemType.Honey_Ticket, "honey_ticket_1");
                break;
            case "honey_ticket_3":
                PurchaseAnimation(PurchaseItemType.Honey_Ticket, "honey_ticket_3");
                break;
            case "honey_ticket_5":
                PurchaseAnimation(PurchaseItemType.Honey_Ticket, "honey_ticket_5");
                break;
            case "honey_ticket_10":
                PurchaseAnimation(PurchaseItemType.Honey_Ticket, "honey_ticket_10");
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Finds the catalogue row for the id and passes its value to the reward popup through a static
    /// field before spawning it, so the popup's Awake sees the count. Example: a honey_ticket_3 row
    /// with value 3 sets Get_Tickt_Cnt to 3.
    /// </summary>
    void PurchaseAnimation(PurchaseItemType item_type, string id)
    {
        switch(item_type)
        {
            case (PurchaseItemType.Honey_Stone):
                foreach (JSONObject item in Shop_json["data"]["items"]["honey_stones"].list)
                {
                    if (item["product_id"].str == id)
                    {
                        StoneGetCtr.Get_Honey_Stone_Cnt = (int)item["value"].f;
                        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.StoneGet);
                        // This break leaves only the foreach, so at most one popup opens; the
                        // outer break then leaves the switch.
                        break;
                    }
                }
                break;

            case (PurchaseItemType.Honey_Ticket):
                foreach (JSONObject item in Shop_json["data"]["items"]["honey_tickets"].list)
                {
                    if (item["product_id"].str == id)
                    {
                        TicketGetCtr.Get_Tickt_Cnt = (int)item["value"].f;
                        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.TicketGet);
                        break;
                    }
                }
                break;

            default:
                break;
        }
    }

    void Post_Android_OrdersAPI()
    {
        GameObject _obj = new GameObject("Android_Orders_API");
        ServerRequestCtr api_Ctr = _obj.AddComponent<ServerRequestCtr>();
        api_Ctr.ApiCallback += CallBackOrdersAPI;

        WWWForm _form = new WWWForm();
        // The path suffix is "/" plus the order id saved by CallBackTestOrderAPI, which ties this
        // receipt to the order created before the store purchase began.
        _form.AddField("purchase_item_id", Receipt_Dic["orderId"]);
        _form.AddField("package_name", Receipt_Dic["packageName"]);
        _form.AddField("product_id", Receipt_Dic["productId"]);
        _form.AddField("signature", Receipt_Dic["signature"]);
        _form.AddField("purchase_token", Receipt_Dic["purchaseToken"]);
        api_Ctr.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.orders, _form, GameData.Access_Token, "/" + Order_ID, true);
    }

    /// <summary>
    /// Sends the whole receipt as one field to the same order path.
    /// </summary>
    void Post_iOS_OrdersAPI(string receipt)
    {
        GameObject _obj = new GameObject("iOS_Orders_API");
        ServerRequestCtr api_Ctr = _obj.AddComponent<ServerRequestCtr>();
        api_Ctr.ApiCallback += CallBackOrdersAPI;

        WWWForm _form = new WWWForm();
        _form.AddField("receipt", receipt);
        api_Ctr.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.orders, _form, GameData.Access_Token, "/" + Order_ID, true);
    }

    /// <summary>
    /// Creates the server-side order before any store UI appears. No path suffix is passed, unlike
    /// the later receipt posts.
    /// </summary>
    void PushTestOrderAPI(string product_id)
    {
        GameObject _obj = new GameObject("Test_Order_API");
        ServerRequestCtr api_Ctr = _obj.AddComponent<ServerRequestCtr>();
        api_Ctr.ApiCallback += CallBackTestOrderAPI;

        WWWForm _form = new WWWForm();
        _form.AddField("product_id", product_id);
        api_Ctr.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.orders, _form, GameData.Access_Token, string.Empty, true);
    }

    /// <summary>
    /// Any non-null reply counts as success; its content is not read.
    /// </summary>
    void CallBackOrdersAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            GetItem();
        }
    }

    void CallBackTestOrderAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            // Order_ID must be stored before InitiatePurchase, because ProcessPurchase leads to
            // Post_Android_OrdersAPI, which builds its path from this value.
            Order_ID = json["order_id"].str;

            // If the id is not among the products registered in Initialize, nothing happens and no
            // message is shown.
            var product = Controller.products.WithID(Purchase_Product_ID);
            if (product != null)
            {
                Product product_1 = Controller.products.WithID(Purchase_Product_ID);
                Controller.InitiatePurchase(Purchase_Product_ID);
            }
        }
    }
}
