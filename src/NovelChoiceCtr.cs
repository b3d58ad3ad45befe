/*
 * Shows up to three story choices from a JSON array. Each choice is either free, a stone-costing
 * choice, or a still-image choice, and the ones the player already picked (listed in
 * GameData.User_choice_ID) get different sprites and text. A click on a free or already-bought
 * choice posts the choice and jumps the scenario at once. Any other click turns on the connecting
 * indicator and checks the stone balance. If enough stones are held it posts stone use, and that
 * callback posts the choice and jumps. Otherwise it opens the sub shop with a product sized to the
 * shortage. Choice_json and Choice_Number carry state from the click to that later callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class NovelChoiceCtr : MonoBehaviour {



    public GameObject ShopBtn;
    public Sprite FreeChoice_Spr;
    public Sprite StoneChoice_Spr;
    public Sprite Still_Stone_Choice_Spr;
    public Sprite UserChoiced_Stone_Spr;
    public Sprite UserChoiced_Still_Spr;

    /// <summary>
    /// SetChoice addresses both arrays by the choice's index in the JSON, so choice i always
    /// appears on object i.
    /// </summary>
    public GameObject[] ChoiceObj = new GameObject[3];
    public GameObject[] StillChoiceObj = new GameObject[3];

    /// <summary>
    /// Static and shared by every instance; looked up by object name only in the first Awake.
    /// </summary>
    private static SubCanvasCtr Sub_Canvas_Ctr;
    private static ConnectingCanvasCtr Conecting_Ctr;

    private NovelDataManager Novel_Data_Mng;

    /// <summary>
    /// Hidden while choices are shown and shown again once a choice leads to a scenario jump.
    /// </summary>
    GameObject NextActionAreaObj;

    /// <summary>
    /// Stored by SetChoice and read later by the click handler, Calculation and the item-use
    /// callback, all indexed by Choice_Number.
    /// </summary>
    JSONObject Choice_json;

    string MainText;
    int Choice_Number;



    private void Awake()
    {

        // Hides every choice object and the shop button, so only SetChoice makes them appear.
        ActiveCtr(false);

        if (Novel_Data_Mng == null)
        {
            Novel_Data_Mng = this.gameObject.GetComponent<NovelDataManager>();
        }

        if (Sub_Canvas_Ctr == null)
        {
            Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
        }
        if (Conecting_Ctr == null)
        {
            Conecting_Ctr = GameObject.Find("ConnectingCanvas").GetComponent<ConnectingCanvasCtr>();
        }

        // Requires a direct child named NextActionArea.
        NextActionAreaObj = transform.Find("NextActionArea").gameObject;

    }

    //表示非表示の切り替えはこのメソッド通してもらいたい
    private void ActiveCtr(bool flg)
    {
        // Fixed at three to match the sizes of the arrays set in the inspector.
        for (int i = 0; i < 3; i++)
        {
            ChoiceObj[i].SetActive(flg);
        }
        for (int i = 0; i < 3; i++)
        {
            StillChoiceObj[i].SetActive(flg);
        }
        ShopBtn.SetActive(flg);
    }



    /// <summary>
    /// 取得したJSONを元に選択肢を表示する
    /// </summary>
    public void SetChoice(JSONObject json)
    {
        // Starts an asynchronous balance refresh; CallBackUserItemAPI updates GameData.Honey_Stone
        // later, so Calculation uses whatever value has arrived by the time of the click.
        GetUserItems();

        NextActionAreaObj.SetActive(false);

        Choice_json = json;

        for (int i = 0; i < Choice_json.Count; i++)
        {
            
            //タイトル名の変換書き換え処理
            if (Choice_json[i]["content"].str.Contains("%first_name%"))
            {

                // A text holding both %first_name% and %last_name% gets both replaced.
                MainText = Choice_json[i]["content"].str.Replace("%first_name%", GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["first_name"].str)
                    .Replace("%last_name%", GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["last_name"].str);

            }
            else if (Choice_json[i]["content"].str.Contains("%last_name%"))
            {

                MainText = Choice_json[i]["content"].str.Replace("%last_name%", GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["last_name"].str);

            }
            else
            {
                MainText = Choice_json[i]["content"].str;
                
            }


            //スチル付きタイプのチョイス表示設定処理
            if (Choice_json[i]["has_still"].b)
            {
            
            //選択済みの場合の処理
            if (User_Choice(Choice_json[i]["id"].str))
            {
            StillChoiceObj[i].GetComponent<Image>().sprite = UserChoiced_Still_Spr;
            StillChoiceObj[i].transform.Find("StoneCntText").GetComponent<Text>().text = string.Empty;
            //本文テキスト挿入文字をUnEscape済みで入れ込む
            StillChoiceObj[i].transform.Find("MainText").GetComponent<Text>().text = string.Format("<color=#A98A3C>{0}</color>", GameData.UnEscape(MainText));
            }
            //選択していない場合の処理
            else
            {
            StillChoiceObj[i].GetComponent<Image>().sprite = Still_Stone_Choice_Spr;
            StillChoiceObj[i].transform.Find("StoneCntText").GetComponent<Text>().text = Choice_json[i]["require_stone_count"].n.ToString();
            StillChoiceObj[i].transform.Find("MainText").GetComponent<Text>().text = string.Format("<color=#FE84B2>{0}</color>", GameData.UnEscape(MainText));
            }
            StillChoiceObj[i].SetActive(true);
            }

            //スチルなしの場合の処理
            else
            {

            //選択済みの場合の処理
            if (User_Choice(Choice_json[i]["id"].str))
                {

                //元々が無料の場合は無料ボタンを返す
                if ((int)Choice_json[i]["require_stone_count"].n == 0)
                {
                    ChoiceObj[i].GetComponent<Image>().sprite = FreeChoice_Spr;
                    ChoiceObj[i].transform.Find("StoneCntText").GetComponent<Text>().text = string.Empty;
                    ChoiceObj[i].transform.Find("MainText").GetComponent<Text>().text = string.Format("<color=#FE84B2>{0}</color>", GameData.UnEscape(MainText));
                }
                //元が石使用の場合
                else
                {
                    ChoiceObj[i].GetComponent<Image>().sprite = UserChoiced_Stone_Spr;
                    ChoiceObj[i].transform.Find("StoneCntText").GetComponent<Text>().text = string.Empty;
                    //本文テキスト挿入文字をUnEscape済みで入れ込む
                    ChoiceObj[i].transform.Find("MainText").GetComponent<Text>().text = string.Format("<color=#A98A3C>{0}</color>", GameData.UnEscape(MainText));
                }

            }
            //選択していない場合の処理
            else
            {
                //無料ボタンを返す
                if ((int)Choice_json[i]["require_stone_count"].n == 0)
                {
                    ChoiceObj[i].GetComponent<Image>().sprite = FreeChoice_Spr;
                    ChoiceObj[i].transform.Find("StoneCntText").GetComponent<Text>().text = string.Empty;
                    ChoiceObj[i].transform.Find("MainText").GetComponent<Text>().text = string.Format("<color=#FE84B2>{0}</color>", GameData.UnEscape(MainText));
                }
                //石使用ボタンを返す
                else
                {
                    ChoiceObj[i].GetComponent<Image>().sprite = StoneChoice_Spr;
                    ChoiceObj[i].transform.Find("StoneCntText").GetComponent<Text>().text = Choice_json[i]["require_stone_count"].n.ToString();
                    ChoiceObj[i].transform.Find("MainText").GetComponent<Text>().text = string.Format("<color=#FE84B2>{0}</color>", GameData.UnEscape(MainText));

                    // The shop button appears only when at least one unchosen, non-still choice
                    // costs stones.
                    if (!ShopBtn.activeSelf)
                    {
                        ShopBtn.SetActive(true);
                    }
                }
            }

                ChoiceObj[i].SetActive(true);
            
            }

        }

    }

    /// <summary>
    /// 石数足りてるかチェックしてたら処理に進める
    /// </summary>
    private void Calculation()
    {
        // Worked example: with 15 stones held and a cost of 30, CntRes is -15, so the shortage is
        // 15 and honey_stone_20 is chosen; with 5 held and a cost of 60, the shortage is 55,
        // giving honey_stone_100.
        int CntRes = GameData.Honey_Stone - (int)Choice_json[Choice_Number]["require_stone_count"].n;

        if (CntRes >= 0) 
        { PostStone(); }
        else 
        {
            // These static fields on SubShopCtr are set before the shop popup opens.
            SubShopCtr.BuyItemType = SubShopCtr.ItemType.Choice;
            SubShopCtr.Choice_Main_Text = Choice_json[Choice_Number]["content"].str;
            SubShopCtr.Choice_Stone_Cnt = (int)Choice_json[Choice_Number]["require_stone_count"].f;

            //不足数に合わせて商品を選ぶ
            int Shortage = -CntRes;

            // Shortages above 100 all map to honey_stone_250.
            if (Shortage <= 20) { SubShopCtr.Product_ID = "honey_stone_20"; }
            else if (Shortage > 20 && Shortage <= 40) { SubShopCtr.Product_ID = "honey_stone_40"; }
            else if (Shortage > 40 && Shortage <= 100) { SubShopCtr.Product_ID = "honey_stone_100"; }
            else { SubShopCtr.Product_ID = "honey_stone_250"; }

            Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.SubShop);
            // On the shop path the indicator that was turned on in OnClickChoiceBtn is turned off
            // here; on the PostStone path CallBackItemUseAPI turns it off.
            Conecting_Ctr.ActiveCreateing(false);
        }
    }


    //チョイスしたプレイヤーの一が当てはまるか比較して返す
    private bool User_Choice(string id)
    {
        // Returns true when the id appears anywhere in the list; the loop goes through the whole
        // list.
        bool flg = false;

        foreach (var item in GameData.User_choice_ID)
        {
            if (item == id)
            {
                flg = true;
            }
        }
        return flg;
    }


    /// <summary>
    /// number is the choice's index in Choice_json and is stored for use by Calculation and the
    /// callbacks.
    /// </summary>
    public void OnClickChoiceBtn(int number)
    {
        Choice_Number = number;

        //無料選択肢だったら
        if ((int)Choice_json[number]["require_stone_count"].n == 0)
        {
            // The choice post has no callback, so the jump happens without waiting for the server.
            PostChoiceAfter(Choice_json[number]["id"].str);
            ActiveCtr(false);
            NextActionAreaObj.SetActive(true);
            Novel_Data_Mng.ScenarioJump(Choice_json[number]["jump_block_id"].str);

        }
        //購入済みの石使用選択肢だったら
        else if (User_Choice(Choice_json[number]["id"].str))
        {
            PostChoiceAfter(Choice_json[Choice_Number]["id"].str);
            ActiveCtr(false);
            NextActionAreaObj.SetActive(true);
            Novel_Data_Mng.ScenarioJump(Choice_json[Choice_Number]["jump_block_id"].str);

        }
        //足りてるか処理
        else
        {
            Conecting_Ctr.ActiveCreateing(true);

            Calculation();
        }
    }


    public void OnClickShopBtn()
    {
        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.Shop);
    }






    /// <summary>
    /// プレイヤーのハニーストーンの所持数を取得する
    /// </summary>
    public void GetUserItems()
    {
        // Each request gets its own GameObject carrying a ServerRequestCtr.
        var ObjReq = new GameObject("Users_API");
        ServerRequestCtr Api = ObjReq.AddComponent<ServerRequestCtr>();
        Api.ApiCallback += CallBackUserItemAPI;

        WWWForm form = new WWWForm();

        //ハニーストーン取得
        Api.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.users_self_items, form, GameData.Access_Token, string.Empty, false);
    }


    //石をサーバーにpostする
    private void PostStone()
    {
        var ObjReq = new GameObject("Item_Use_API");
        ServerRequestCtr Api = ObjReq.AddComponent<ServerRequestCtr>();
        Api.ApiCallback += CallBackItemUseAPI;

        //ハニーストーンの数を送る
        WWWForm form = new WWWForm();
        // The count sent is the choice's stone cost.
        form.AddField("count", (int)Choice_json[Choice_Number]["require_stone_count"].n);

        //ハニーストーンpost
        Api.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_items, form, GameData.Access_Token, "/honey_stone", false);

    }

    //選択肢IDをpostする
    private void PostChoiceAfter(string id)
    {
        var ObjReq = new GameObject("User_Choice_API");
        ServerRequestCtr Api = ObjReq.AddComponent<ServerRequestCtr>();

        WWWForm form = new WWWForm();
        form.AddField("choice_id", id);
        // Reports the current line and chapter from NovelDataManager's static values, with
        // finished set to false.
        form.AddField("line_number", NovelDataManager.Line_Cnt);
        form.AddField("finished", "false");

        Api.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_chapters, form, GameData.Access_Token, "/"+NovelDataManager.Chapter_ID, false);
    }

    #region API
    private void CallBackUserItemAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        // A null response leaves the stored counts and the label unchanged.
        if (json != null)
        {
            GameData.Honey_Stone = (int)json["data"]["user"]["honey_stone"]["total_count"].n;
            GameData.Honey_Ticket = (int)json["data"]["user"]["ticket"]["total_count"].n;

            ShopBtn.transform.Find("Text").GetComponent<Text>().text = GameData.Honey_Stone.ToString();
            
        }
    }

    private void CallBackItemUseAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        // A null response runs nothing here, so the choices stay on screen and no jump happens.
        if (json != null)
        {
            PostChoiceAfter(Choice_json[Choice_Number]["id"].str);
            ActiveCtr(false);
            NextActionAreaObj.SetActive(true);

            Conecting_Ctr.ActiveCreateing(false);
            // Uses Choice_Number from the click that led to PostStone.
            Novel_Data_Mng.ScenarioJump(Choice_json[Choice_Number]["jump_block_id"].str);
        }
    }
    #endregion



}
