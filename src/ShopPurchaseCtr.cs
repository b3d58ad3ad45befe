/*
 * Runs in-app purchases for the shop through Unity IAP together with the game server. Awake
 * fetches the shop items; their callback stores Shop_json, fills the ShopPageCtr cards and
 * registers the products with the store. Purchase first asks the server for an order id. Only when
 * that answer arrives does the store purchase begin. ProcessPurchase then breaks the Google Play
 * receipt into Receipt_Dic and posts it to the order. The server's reply shows a popup with the
 * bought amount. Shared fields carry state between these asynchronous steps, so Shop_json must be
 * set before Initialize and Controller before any purchase.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

public class ShopPurchaseCtr : MonoBehaviour,IStoreListener
{
    /// <summary>実際の購入アイテムタイプ</summary>
    private enum PurchaseItemType
    {
        Honey_Stone,
        Honey_Ticket
    }

    /// <summary>
    /// Stays null until OnInitialized; CallBackTestOrderAPI dereferences it.
    /// </summary>
    IStoreController Controller { get; set; }                                            //ストアコントローラ       
    IExtensionProvider Extensions { get; set; }                                          //エクステンション             

    private SubCanvasCtr Sub_Canvas_Ctr;                                                 //サブキャンバスコントローラ
    private JSONObject Shop_json;                                                        //ショップコンテンツ
    /// <summary>
    /// Built anew for each completed purchase and read by Post_Android_OrdersAPI.
    /// </summary>
    private Dictionary<string, string> Receipt_Dic;                                      //レシート
    /// <summary>
    /// Set from the tapped object in Purchase, then overwritten with the store's own id in
    /// ProcessPurchase, and read by GetItem.
    /// </summary>
    private string Purchase_Product_ID;                                                  //購入商品
    /// <summary>
    /// Comes from the first orders call and is sent as the path suffix of the second.
    /// </summary>
    private string Order_ID;                                                             //注文ID
    private void Awake()
    {
        Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
        // Starts the chain: the item list must arrive before the store can be initialized.
        GetShopContent();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    void Initialize()
    {
        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Products are registered for every store entry in the list, not just google_play ones; an
        // item_type outside the three cases is not registered at all.
        foreach (var LoopJson in Shop_json["data"]["items"]["honey_stones"].list)
        {
            switch (LoopJson["item_type"].str)
            {
                case "consumable":
                    builder.AddProduct(LoopJson["product_id"].str, ProductType.Consumable);
                    break;
                case "subscription":
                    //サブスクリプション
                    builder.AddProduct(LoopJson["product_id"].str, ProductType.Subscription);
                    break;
                case "nonconsumable":
                    //永続的購入
                    builder.AddProduct(LoopJson["product_id"].str, ProductType.NonConsumable);
                    break;
            }
        }
        // Tickets follow the same item_type mapping as stones.
        foreach (var LoopJson in Shop_json["data"]["items"]["honey_tickets"].list)
        {
            switch (LoopJson["item_type"].str)
            {
                case "consumable":
                    builder.AddProduct(LoopJson["product_id"].str, ProductType.Consumable);
                    break;
                case "subscription":
                    //サブスクリプション
                    builder.AddProduct(LoopJson["product_id"].str, ProductType.Subscription);
                    break;
                case "nonconsumable":
                    //永続的購入
                    builder.AddProduct(LoopJson["product_id"].str, ProductType.NonConsumable);
                    break;
            }
        }
        //アプリ内で定義しているアイテムか確認
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// 初期化完了
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="extensions"></param>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        //ストアコントローラとベースから渡される
        this.Controller = controller;
        this.Extensions = extensions;

        //課金シーン開始を運営側に通知（UnityAnalyticsの挙動を見たかった）
        Analytics.CustomEvent("Purchase_Initialize", new Dictionary<string, object> { { "Initialize", true } });

        //フェードアウト
        GameObject.Find("FadeCanvas").GetComponent<FadeCanvasCtr>().StartFadeIn();

        //年齢未認証であれば年齢認証ポップアップ
        if (GameData.Age_Check == "false") { GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>().CallSubCanvasPrefab(SubCanvasCtr.SubPopup.AgeVerification); }
    }

    /// <summary>
    /// 初期化失敗
    /// </summary>
    /// <param name="error"></param>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log(error);
        //課金シーン開始を運営側に通知（UnityAnalyticsの挙動を見たかった）
        Analytics.CustomEvent("Purchase_Initialize", new Dictionary<string, object> { { "Initialize", false } });
        //オフライン時
        GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>().ActivePopup(MessageCanvasCtr.MessageType.Error,
            GameData.UI_Label("connection_error"),
            error.ToString(),
            GameData.UI_Label("exit_button_common"),
            GameData.UI_Label("support_contact"));
    }

    /// <summary>
    /// モバイル端末から行う初回APIの通信
    /// </summary>
    /// <param name="obj"></param>
    public void Purchase(GameObject obj)
    {
        // The product id is the tapped object's name and waits in the field until the order id
        // returns.
        Purchase_Product_ID = obj.name;
        // No store purchase starts here; CallBackTestOrderAPI begins it after the server issues an
        // order id.
        PushTestOrderAPI(obj.name);
        
    }

    /// <summary>
    /// 購入失敗
    /// </summary>
    /// <param name="i"></param>
    /// <param name="p"></param>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        // A failed purchase is only logged; no request or popup follows.
        Debug.Log("プロダクトID : " + i);
        Debug.Log(p);
    }

    /// <summary>
    /// 購入完了
    /// </summary>
    /// <param name="e"></param>
    /// <returns></returns>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Purchase_Product_ID = e.purchasedProduct.definition.id;

        //パース直放置ダメだった
        //Json自分で作ってみる
        JSONObject jsonString = new JSONObject(e.purchasedProduct.receipt);

        var PayLoad = GameData.UnEscape(jsonString["Payload"].str);
        JSONObject PayJson = new JSONObject(PayLoad);

        var json = GameData.UnEscape(PayJson["json"].str);
        JSONObject jsonjson = new JSONObject(json);

        // A new dictionary per purchase, so the Add calls never meet a key that is already there.
        Receipt_Dic = new Dictionary<string, string>();
        Receipt_Dic.Add("Store", jsonString["Store"].str);
        Receipt_Dic.Add("TransactionID", jsonString["TransactionID"].str);

        Receipt_Dic.Add("signature", PayJson["signature"].str);
        Receipt_Dic.Add("orderId", jsonjson["orderId"].str);
        Receipt_Dic.Add("packageName", jsonjson["packageName"].str);
        Receipt_Dic.Add("productId", jsonjson["productId"].str);
        Receipt_Dic.Add("purchaseTime", jsonjson["purchaseTime"].str);
        Receipt_Dic.Add("purchaseState", jsonjson["purchaseState"].str);
        Receipt_Dic.Add("purchaseToken", jsonjson["purchaseToken"].str);
       
        // The receipt layout read above is Google Play's, and it is sent to the Android orders
        // request.
        Post_Android_OrdersAPI();
        // Complete tells Unity IAP that the purchase is finished right away, before the server has
        // answered the orders post.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// アイテムの取得
    /// </summary>
    private void GetItem()
    {
        // An id outside these eight cases shows no popup.
        switch (Purchase_Product_ID)
        {
            //蜜類
            case "honey_stone_20": PurchaseAnimation(PurchaseItemType.Honey_Stone, "honey_stone_20"); break;
            case "honey_stone_40": PurchaseAnimation(PurchaseItemType.Honey_Stone, "honey_stone_40"); break;
            case "honey_stone_100": PurchaseAnimation(PurchaseItemType.Honey_Stone, "honey_stone_100"); break;
            case "honey_stone_250": PurchaseAnimation(PurchaseItemType.Honey_Stone, "honey_stone_250"); break;

            //チケット類
            case "honey_ticket_1": PurchaseAnimation(PurchaseItemType.Honey_Ticket, "honey_ticket_1"); break;
            case "honey_ticket_3": PurchaseAnimation(PurchaseItemType.Honey_Ticket, "honey_ticket_3"); break;
            case "honey_ticket_5": PurchaseAnimation(PurchaseItemType.Honey_Ticket, "honey_ticket_5"); break;
            case "honey_ticket_10": PurchaseAnimation(PurchaseItemType.Honey_Ticket, "honey_ticket_10"); break;
        }
    }

    /// <summary>
    /// アイテム取得時の演出表示
    /// </summary>
    /// <param name="item_type"></param>
    /// <param name="id"></param>
    private void PurchaseAnimation(PurchaseItemType item_type, string id)
    {
        switch (item_type)
        {
            case PurchaseItemType.Honey_Stone:
                // The amount comes from the cached shop list, not from the store or the server
                // reply.
                foreach (var loopJson in Shop_json["data"]["items"]["honey_stones"].list)
                {
                    // Each id is listed once per store: only the first match opens the popup.
                    if(loopJson["product_id"].str == id)
                    {
                        // The count is set on the static field before the popup opens.
                        StoneGetCtr.Get_Honey_Stone_Cnt = (int)loopJson["value"].n;
                        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.StoneGet);
                        break;
                    }
                }
                break;
            case PurchaseItemType.Honey_Ticket:
                foreach (var loopJson in Shop_json["data"]["items"]["honey_tickets"].list)
                {
                    if(loopJson["product_id"].str == id)
                    {
                        // Same as for stones: the ticket count is set before the ticket popup
                        // opens.
                        TicketGetCtr.Get_Tickt_Cnt = (int)loopJson["value"].n;
                        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.TicketGet);
                        break;
                    }
                }
                break;
        }
    }

    /// <summary>
    ///【API】 モバイル端末 ● と ●サーバ上 での ●API を用いた 購入データの生成
    /// 2回目のAPICall
    /// 注文情報を送信
    /// </summary>
    private void Post_Android_OrdersAPI()
    {
        var API = new GameObject("Android_Orders_API");
        ServerRequestCtr API_RequestCtr = API.AddComponent<ServerRequestCtr>();
        API_RequestCtr.ApiCallback += CallBackOrdersAPI;
        WWWForm form = new WWWForm();
        // The server's purchase_item_id field gets the Google orderId.
        form.AddField("purchase_item_id", Receipt_Dic["orderId"]);
        form.AddField("package_name",Receipt_Dic["packageName"]);
        form.AddField("product_id",Receipt_Dic["productId"]);
        form.AddField("signature",Receipt_Dic["signature"]);
        form.AddField("purchase_token",Receipt_Dic["purchaseToken"]);
        // The order id from the first call goes in as the path suffix, so an order "abc" posts to
        // orders/abc.
        API_RequestCtr.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.orders, form, GameData.Access_Token, "/" + Order_ID, true);
    }

    /// <summary>
    /// Sends the whole receipt as one field to the same order path, in place of the parsed Android
    /// fields.
    /// </summary>
    private void Post_iOS_OrdersAPI(string receipt)
    {
        var API = new GameObject("iOS_Orders_API");
        ServerRequestCtr API_RequestCtr = API.AddComponent<ServerRequestCtr>();
        API_RequestCtr.ApiCallback += CallBackOrdersAPI;
        WWWForm form = new WWWForm();
        form.AddField("receipt", receipt);
        API_RequestCtr.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.orders, form, GameData.Access_Token, "/" + Order_ID, true);
    }

    /// <summary>
    /// 【API】 モバイル端末からの ●ゲームサーバ上 での ●API を用いた 購入情報の更新を DB テーブルへ登録
    /// 初回APICall
    /// 注文IDを払い出し
    /// </summary>
    private void PushTestOrderAPI(string product_id)
    {
        // The first orders post has no suffix and sends only the product id; its reply holds the
        // new order id.
        var API = new GameObject("Test_Order_API");
        ServerRequestCtr API_RequestCtr = API.AddComponent<ServerRequestCtr>();
        API_RequestCtr.ApiCallback += CallBackTestOrderAPI;
        WWWForm form = new WWWForm();
        form.AddField("product_id", product_id);
        API_RequestCtr.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.orders, form, GameData.Access_Token, string.Empty, true);
    }

    /// <summary>
    /// ショップ内のアイテムの取得
    /// </summary>
    private void GetShopContent()
    {
        var API = new GameObject("Shop_API");
        ServerRequestCtr API_RequestCtr = API.AddComponent<ServerRequestCtr>();
        API_RequestCtr.ApiCallback += CallBackShopAPI;
        WWWForm form = new WWWForm();
        // A GET to the items API; the answer is handled in CallBackShopAPI.
        API_RequestCtr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.items, form, GameData.Access_Token, string.Empty, true);
    }
    /// <summary>
    /// 【API】モバイル端末 ● と ゲームサーバ上 での ●API を用いた 購入データ
    /// 一部項目に対して内容の取得ができます
    /// </summary>
    /// <param name="api"></param>
    /// <param name="json"></param>
    private void CallBackOrdersAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        // Only a non-null reply gives the item popup; a failed post shows nothing here.
        if (json != null)
        {
            GetItem();
            return;
        }
    }

    /// <summary>
    /// 【API】モバイル端末からの ゲームサーバー上 での ●API を用いた 購入情報の更新を DB テーブルへ登録
    /// </summary>
    /// <param name="api"></param>
    /// <param name="json"></param>
    private void CallBackTestOrderAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            Order_ID = json["order_id"].str;
            // WithID returns null for an id that Initialize did not register, and then no store
            // purchase begins.
            if (Controller.products.WithID(Purchase_Product_ID) != null)
            {
                Controller.products.WithID(Purchase_Product_ID);
                // The store flow then goes on in ProcessPurchase or OnPurchaseFailed.
                Controller.InitiatePurchase(Purchase_Product_ID);
            }

            return;
        }
    }

    //アプリ側で編集可能な商品情報一覧を取得
    private void CallBackShopAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            // Cached for Initialize and PurchaseAnimation, which both read it later.
            Shop_json = json;
            // An empty list skips the card build, so its template is neither cloned nor destroyed.
            if (json["data"]["items"]["honey_stones"].Count != 0)
            {
                JSONObject HoneyStoneJson = json["data"]["items"]["honey_stones"];
                // ShopPageCtr is taken from the same GameObject as this component.
                this.gameObject.GetComponent<ShopPageCtr>().CreateHoneyStone(HoneyStoneJson);
            }

            if (json["data"]["items"]["honey_tickets"].Count != 0)
            {
                JSONObject Honey_Ticket_Json = json["data"]["items"]["honey_tickets"];
                this.gameObject.GetComponent<ShopPageCtr>().CreateHoneyTicket(Honey_Ticket_Json);
            }
            // Initialize runs only after Shop_json is set; with a null reply the store is never
            // initialized and Controller stays null.
            Initialize();
        }
    }
}
