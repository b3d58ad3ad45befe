/*
 * Builds the home page in stages that are chained through completion counters. Start shows the
 * loading indicator, requests the user's items and the home data, and posts a login unless Reload
 * is set. The home reply is split into features (banners) and categories (books). Each banner
 * image and book cover is either found cached under persistentDataPath or downloaded, and both
 * paths end in the same completion callback. When every banner is counted, the banners are built
 * and the covers are checked. When every cover is counted, the category and book rows are built,
 * the loading indicator is hidden, book progress is posted and the fade-in starts.
 */
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

public class MyPageManager : MonoBehaviour {

    /// <summary>
    /// A static flag shared by every instance. When it is true, the user-items and home requests
    /// pass false as their last argument and no login is posted.
    /// </summary>
    public static bool Reload;

    /// <summary>
    /// Static references found by name once and shared across instances. Unity's == treats a
    /// destroyed object as null, so each one is looked up again after its canvas is destroyed.
    /// </summary>
    static ConnectingCanvasCtr Conect_Ctr;
    static MainCanvasCtr Main_Canvas_Ctr;
    static SubCanvasCtr Sub_Canvas_Ctr;
    static FadeCanvasCtr Fade_Ctr;
    MenubarCanvasCtr MenuBar_Ctr;

    JSONObject BookAPI_json;
    JSONObject features_json;
    JSONObject categories_json;

    /// <summary>
    /// Counts finished banner images, cached or downloaded, against features_json.Count.
    /// </summary>
    int Banner_DL_Fin_Cnt;
    /// <summary>
    /// Counts finished book covers against Book_Cnt, which holds the number of books that have a
    /// non-null cover_id.
    /// </summary>
    int Book_DL_Fin_Cnt;
    int Book_Cnt;

    /// <summary>
    /// Cache folders; each image file is named by its cover_id, appended directly after the
    /// trailing slash.
    /// </summary>
    string BannerResource_Path;
    string BookResource_Path;

    /// <summary>
    /// Every instantiated book row, kept so that CallBackBookProgress can match rows to progress
    /// entries by name.
    /// </summary>
    List<GameObject> BookObjs;

    /// <summary>
    /// Book ids without duplicates; Book_IDs is the array snapshot that PostBookProgress sends.
    /// </summary>
    List<string> Books_ID_List;
    string[] Book_IDs;

    public Transform ContentTrans;
    public Transform BannerTrans;
    public Transform BannerMarkTrans;

    public GameObject BannerObj;
    public GameObject BookObjTemplate;
    public GameObject CategoryObjTemplate;
    public GameObject MarkTempelteObj;
    public GameObject AppVerTextObj;

    public Text Honey_StoneText;
    public Text Honey_TicketText;

    void Awake() {

        if (Main_Canvas_Ctr == null)
        {
            Main_Canvas_Ctr = GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>();
        }

        if(Sub_Canvas_Ctr == null)
        {
            Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
        }

        if(Fade_Ctr == null)
        {
            Fade_Ctr = GameObject.Find("FadeCanvas").GetComponent<FadeCanvasCtr>();
        }

        if(Conect_Ctr == null)
        {
            Conect_Ctr = GameObject.Find("ConnectingCanvas").GetComponent<ConnectingCanvasCtr>();
        }

        // The menu bar reference is not static, so it is looked up on every Awake.
        MenuBar_Ctr = GameObject.Find("MenuBarCanvas").GetComponent<MenubarCanvasCtr>();

        BannerResource_Path = Application.persistentDataPath + "/resource/texture/home/banner/";
        BookResource_Path = Application.persistentDataPath + "/resource/texture/home/book/";

        BookObjs = new List<GameObject>();

        Books_ID_List = new List<string>();
    }

    // Use this for initialization
    void Start () {

        // The loading indicator stays on until SettingAppVer runs after the book rows are built.
        Conect_Ctr.ActiveCreateing(true);

        PushUserItem();
        // Both requests go out together, and their callbacks fill different parts of the page
        // independently.
        GetBooksPush();

        if (!Reload)
        {
            PostUserLogin();
        }
    }

    void BannerResourceCheck()
    {
        // With no features, the banner template is removed and the flow goes straight to the book
        // covers.
        if (features_json.Count != 0)
        {
            foreach (JSONObject feature in features_json.list)
            {
                // A cache hit calls DL_Fin_Banner synchronously inside this loop. With 3 features,
                // 2 cached and 1 downloading, the count reaches 2 here and 3 in the download
                // callback, which then builds the banners.
                if (!File.Exists(BannerResource_Path + feature["cover_id"].str))
                {
                    DownLoadBannerTexture(feature["cover_url"].str, feature["cover_id"].str);
                }
                else
                {
                    // A cached image counts through the same callback as a download.
                    DL_Fin_Banner(TextureRequestCtr.TextureType.Banner, BannerResource_Path + feature["cover_id"].str);

                }
            }
        }
        else
        {
            Object.Destroy(BannerObj);
            CategoryResourceCheck();
        }

    }

    void CreateBanner()
    {
        // One page marker is made per banner, named by its 0-based index.
        int mark_cnt = 0;
        foreach (JSONObject feature in features_json.list)
        {
            GameObject banner_obj = Instantiate(BannerObj);
            banner_obj.transform.SetParent(BannerTrans, false);
            banner_obj.name = feature["link"].str;
            // The texture is created at 750x312, but LoadImage resizes it to the image's own size.
            banner_obj.GetComponent<RawImage>().texture = TextureLoad(BannerResource_Path + feature["cover_id"].str, 750, 312);
            banner_obj.SetActive(true);

            // マークの生成
            GameObject mark_obj = Instantiate(MarkTempelteObj);
            mark_obj.transform.SetParent(BannerMarkTrans, false);
            mark_obj.name = mark_cnt.ToString();
            mark_cnt++;
        }
        BannerTrans.GetComponent<FlickViewChangeCtr>().Flick_content = FlickViewChangeCtr.FlickContent.Banner;
        // The highest page index; for 3 banners the counter ends at 3, so this is 2.
        BannerTrans.GetComponent<FlickViewChangeCtr>().ContentMaxNumber = mark_cnt-1;
        BannerTrans.GetComponent<FlickViewChangeCtr>().ContentNowNumber = 0;
        BannerTrans.GetComponent<FlickViewChangeCtr>().SetDefaultPosition();
        Object.Destroy(BannerObj);

        // The covers are only checked once the banners exist, so the two download phases run one
        // after the other.
        CategoryResourceCheck();
    }

    void CategoryResourceCheck()
    {
        // Book_Cnt is only computed while it is still 0. It counts books with a non-null cover_id
        // across all categories, and a book listed in two categories is counted twice.
        if(Book_Cnt == 0)
        {
            foreach (JSONObject category in categories_json.list)
            {
                foreach (JSONObject book in category["books"].list)
                {
                    if (!book["cover_id"].IsNull)
                    {
                        Book_Cnt++;
                    }

                }
            }
        }

        // With no cover to wait for, the books are built at once.
        if (Book_Cnt == 0)
        {
            CreateCategoryBook();
        }


        foreach (JSONObject category in categories_json.list)
        {
            foreach (JSONObject book in category["books"].list)
            {
                if (!File.Exists(BookResource_Path + book["cover_id"].str))
                {
                    // A book with no cover_id is neither downloaded nor counted, which matches how
                    // Book_Cnt was computed.
                    if (!book["cover_id"].IsNull)
                    {
                        DownLoadBookTexture(book["cover_url"].str, book["cover_id"].str);
                    }
                }
                else
                {
                    // A cached cover counts through the same callback as a download.
                    DL_Fin_Book(TextureRequestCtr.TextureType.Book, BookResource_Path + book["cover_id"].str);
                }
            }
        }
    }

    void CreateCategoryBook()
    {
        foreach (JSONObject category in categories_json.list)
        {
            GameObject category_obj = Instantiate(CategoryObjTemplate);
            category_obj.transform.SetParent(ContentTrans, false);
            // The category's unescaped title serves both as the object name and as the shown text.
            category_obj.name = GameData.UnEscape(category["category_title"].str);
            category_obj.SetActive(true);

            category_obj.transform.Find("CategoryText").GetComponent<Text>().text = GameData.UnEscape(category["category_title"].str);

            // Book rows for this category are parented under its BookContent child.
            Transform BookContent_Trans = category_obj.transform.Find("BookContent").transform;


            foreach (JSONObject book in category["books"].list)
            {
                GameObject book_obj = Instantiate(BookObjTemplate);
                book_obj.transform.SetParent(BookContent_Trans, false);
                // The row name is the book id; OnClickNovelBtn and CallBackBookProgress both rely
                // on it.
                book_obj.name = book["id"].str;

                // A book may appear in several categories. Each appearance gets a row, but its id
                // is stored only once.
                if (!Books_ID_List.Contains(book["id"].str))
                {
                    Books_ID_List.Add(book["id"].str);
                }

                BookObjs.Add(book_obj);

                book_obj.transform.Find("TitleText").GetComponent<Text>().text = string.Format("{0}\n{1}", GameData.UnEscape(book["title_name"].str), GameData.UnEscape(book["name"].str));

                // A cover is applied only if its cached file exists; the 186x276 size is replaced
                // by LoadImage.
                if (!book["cover_id"].IsNull && File.Exists(BookResource_Path + book["cover_id"].str))
                {
                    book_obj.transform.Find("Thum").GetComponent<RawImage>().texture = TextureLoad(BookResource_Path + book["cover_id"].str, 186, 276);
                }

                // Removing the Button makes a coming-soon book unclickable, and its new mark is
                // hidden.
                if (book["comingSoon"].b)
                {
                    Destroy(book_obj.GetComponent<Button>());
                    book_obj.transform.Find("Thum/CommingSoonImg").gameObject.SetActive(true);
                    book_obj.transform.Find("Thum/NewMark").gameObject.SetActive(false);
                }
                else
                {
                    book_obj.transform.Find("Thum/CommingSoonImg").gameObject.SetActive(false);
                    book_obj.transform.Find("Thum/NewMark").gameObject.SetActive(book["is_recent_added"].b);
                }

                // The PrologueFlg child is kept only for books with a prologue, because
                // OnClickNovelBtn uses its presence as the flag.
                if (!book["prologue"].b)
                {
                    Object.Destroy(book_obj.transform.Find("PrologueFlg").gameObject);
                }
                

                book_obj.SetActive(true);

            }
        }

        // The templates are destroyed only after every row has been copied from them.
        Object.Destroy(CategoryObjTemplate);
        Object.Destroy(BookObjTemplate);

        Book_IDs = Books_ID_List.ToArray();

        SettingAppVer();
    }

    void SettingAppVer()
    {
        // SetParent appends the version text as the last child, so it appears after all the
        // categories.
        AppVerTextObj.transform.SetParent(ContentTrans, false);
        AppVerTextObj.GetComponent<Text>().text = "App Ver " + Application.version;
        Conect_Ctr.ActiveCreateing(false);

        PostBookProgress();
        Fade_Ctr.StartFadeIn();

        // First_Time is stored as a string. On the first run it is switched to "False" and saved
        // before the pick-up popup opens, so the popup shows only once.
        if (GameData.First_Time == "True")
        {
            GameData.First_Time = "False";
            GameData.SavePrefs();
            Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.PickUpTitle);
        }
    }

    /// <summary>
    /// Reads the whole file into memory and decodes it with LoadImage, which replaces the
    /// placeholder width and height.
    /// </summary>
    Texture2D TextureLoad(string path, int width, int height)
    {
        Texture2D tex = new Texture2D(width, height);

        FileStream fileStream;
        fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
        BinaryReader bin = new BinaryReader(fileStream);
        byte[] bytes = bin.ReadBytes((int)bin.BaseStream.Length);
        bin.Close();

        fileStream.Dispose();
        fileStream = null;

        if (bytes != null)
            tex.LoadImage(bytes);

        return tex;
    }

    public void OnClickMenuBtn()
    {
        MenuBar_Ctr.MenuCtr();
    }

    public void OnClickNovelBtn(GameObject obj)
    {
        BookChoiceCtr.Book_id = obj.name;

        BookChoiceCtr.SetChapter_Number = 0;

        // Transform.Find returning a non-null child is read as true, which marks the book as
        // having a prologue.
        if (obj.transform.Find("PrologueFlg"))
        {
            BookChoiceCtr.Prologue_flg = true;
        }
        else
        {
            BookChoiceCtr.Prologue_flg = false;
        }

        // BookChoiceCtr's static fields must be set before the popup opens, because the popup
        // reads them.
        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.BookChoice);

    }

    // 所持はちみつチケットボタン
    public void OnClickTicketBtn()
    {
        Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.Ticket_Shop, false, false, FadeCanvasCtr.Popup.Loading);
    }

    // 所持はちみつ石ボタン
    public void OnClickShopBtn()
    {
        Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.Stone_Shop, false, false, FadeCanvasCtr.Popup.Loading);
    }



    public void OnClickLogoBtn()
    {
        Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, false, false, FadeCanvasCtr.Popup.None);
    }



    public void PushUserItem()
    {
        GameObject server = new GameObject("Users_API");
        ServerRequestCtr server_request_ctr = server.AddComponent<ServerRequestCtr>();
        server_request_ctr.ApiCallback += CallBackUserItemAPI;
        WWWForm parameters = new WWWForm();

        // The two branches differ only in the last argument, which is true on a first load and
        // false on a reload.
        if (!Reload)
        {
            server_request_ctr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.users_self_items, parameters, GameData.Access_Token, string.Empty, true);
        }
        else
        {
            server_request_ctr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.users_self_items, parameters, GameData.Access_Token, string.Empty, false);
        }

    }

    void PostBookProgress()
    {
        GameObject server = new GameObject("Book_Progress");
        ServerRequestCtr server_request_ctr = server.AddComponent<ServerRequestCtr>();
        server_request_ctr.ApiCallback += CallBackBookProgress;
        WWWForm parameters = new WWWForm();

        // Builds a JSON array string by hand. The ids a and b give ["a","b"], and an empty list
        // gives [""].
        string BookIdTotal = "[\"" + string.Join("\",\"", Book_IDs) + "\"]";


        parameters.AddField("book_ids", BookIdTotal);
        server_request_ctr.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_books_status, parameters, GameData.Access_Token, string.Empty, false);
    }

    void GetBooksPush()
    {
        GameObject server = new GameObject("Home_API");
        ServerRequestCtr server_request_ctr = server.AddComponent<ServerRequestCtr>();
        server_request_ctr.ApiCallback += CallBackHomeAPI;
        WWWForm parameters = new WWWForm();
        if (!Reload)
        {
            server_request_ctr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.home, parameters, GameData.Access_Token, string.Empty, true);
        }
        else
        {
            server_request_ctr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.home, parameters, GameData.Access_Token, string.Empty, false);
        }

    }

    void DownLoadBannerTexture(string url, string id)
    {
        GameObject server = new GameObject();
        TextureRequestCtr server_request_ctr = server.AddComponent<TextureRequestCtr>();
        server_request_ctr.TextureDL_Callback += DL_Fin_Banner;
        // The reply goes to DL_Fin_Banner, which shares its counter with the cache hits from
        // BannerResourceCheck.
        server_request_ctr.SetTextureRequest(TextureRequestCtr.TextureType.Banner, url, id, false);
    }

    void DownLoadBookTexture(string url, string id)
    {
        GameObject server = new GameObject();
        TextureRequestCtr server_request_ctr = server.AddComponent<TextureRequestCtr>();
        server_request_ctr.TextureDL_Callback += DL_Fin_Book;
        server_request_ctr.SetTextureRequest(TextureRequestCtr.TextureType.Book, url, id, false);
    }

    void PostUserLogin()
    {

        // The login post registers no callback, so its reply is not handled here.
        GameObject server = new GameObject("User_Login_API");
        ServerRequestCtr server_request_ctr = server.AddComponent<ServerRequestCtr>();
        WWWForm parameters = new WWWForm();
        parameters.AddField("version", Application.version);

        server_request_ctr.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_login, parameters, GameData.Access_Token, string.Empty, true);
    }


    void CallBackUserItemAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            // The counts arrive as floats (.n) and are truncated to int before they are stored and
            // shown.
            GameData.Honey_Stone = (int)json["data"]["user"]["honey_stone"]["total_count"].n;
            GameData.Honey_Ticket = (int)json["data"]["user"]["ticket"]["total_count"].n;
            Honey_StoneText.text = GameData.Honey_Stone.ToString();
            Honey_TicketText.text = GameData.Honey_Ticket.ToString();

        }
    }


    void CallBackBookProgress(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            JSONObject books_json = json["data"]["books"];
            // Every row whose name matches gets the progress value, so a book listed in two
            // categories is updated in both.
            foreach (JSONObject book in books_json.list)
            {
                foreach (GameObject books_obj in BookObjs)
                {
                    if (books_obj.name == book["id"].str)
                    {
                        books_obj.transform.Find("ProgressBar").GetComponent<Slider>().value = book["progress"].f;
                    }
                }
            }
        }
    }

    void CallBackHomeAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            BookAPI_json = json;

            // Storing both sections first is needed, because the banner and cover counters compare
            // against them later.
            features_json = json["data"]["features"];
            categories_json = json["data"]["categories"];
            BannerResourceCheck();
        }
        else
        {
            // On a null reply the chain stops here, and the loading indicator is never hidden.
            Debug.LogError("HOME API CALL BACK JSON NULL!!");
        }

    }

    void DL_Fin_Banner(TextureRequestCtr.TextureType type, string path)
    {
        Banner_DL_Fin_Cnt++;
        // Counts cached and downloaded images alike.
        if (Banner_DL_Fin_Cnt == features_json.Count)
        {
            CreateBanner();
        }
    }

    void DL_Fin_Book(TextureRequestCtr.TextureType type, string path)
    {
        Book_DL_Fin_Cnt++;
        // Counts cached and downloaded covers alike, up to the cover-id count.
        if (Book_DL_Fin_Cnt == Book_Cnt)
        {
            CreateCategoryBook();
        }
    }

}
