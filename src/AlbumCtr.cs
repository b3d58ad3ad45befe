/*
 * Builds an album screen of characters and their chapter stills from the server's album data, and
 * can start an extra scenario from it. Start requests the album list; its callback first makes
 * sure each character badge, then each chapter still, is present under the persistent album
 * folder, counting every cached, skipped or downloaded file until the totals match. Only then are
 * the character pages, page marks and chapter tiles built. While tiles are built, per-tile state
 * goes into dictionaries keyed by collectionId, which the click handlers read later to zoom,
 * prompt or start reading. Reading fetches the chapter's background and portrait resources,
 * re-downloads any whose stored timestamp differs, and opens the novel page once both sets report
 * done.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Text;

public class AlbumCtr : MonoBehaviour
{
    /// <summary>
    /// Read by GetAlbumContent to build the request path "/" + Title_ID + "/albums", so it must be
    /// set before this component's Start runs.
    /// </summary>
    public static string Title_ID;
    public GameObject ZoomStillObj;
    public GameObject MarkTempleteObj;
    public GameObject CharacterTempleteObj;
    public GameObject AlbumTempleteObj;
    public Transform MarkAreaTrns;
    public Transform CharaCterContentTrns;
    /// <summary>
    /// Not set in the inspector: CreateCharacter points it at the current character's scroll
    /// content just before calling CreateAlbum, which parents every new tile under it.
    /// </summary>
    Transform AlbumContentTrns;
    public Texture2D NoOpen_Still_Img;
    public Texture2D NoOpen_Scenario_Only_Img;
    public Texture2D Open_Scenario_Only_Img;
    SubCanvasCtr Sub_Canvas_Ctr;
    FadeCanvasCtr Fade_Canvas_Ctr;
    MessageCanvasCtr Message_Canvas_Ctr;
    /// <summary>
    /// All six dictionaries are keyed by collectionId and filled only in CreateAlbum with Add, so a
    /// duplicate collectionId throws. Collection_Open holds every tile except an opened still
    /// without a parent chapter, Collection_ExScenarioID holds only opened tiles, and the other
    /// four hold only locked tiles.
    /// </summary>
    Dictionary<string, bool> Collection_Open;
    Dictionary<string, string> Collection_GetBookID;
    Dictionary<string, string> Collection_GetChapterID;
    Dictionary<string, string> Collection_ExScenarioID;
    Dictionary<string, bool> Collection_Access;
    Dictionary<string, int> Collection_GetChapterNumber;
    JSONObject AlbumJSON;
    /// <summary>
    /// Scratch path shared by several methods and overwritten on each use, so its value means
    /// nothing between calls.
    /// </summary>
    string FilePath;
    /// <summary>
    /// Set by OnClickReadbtn just before GetResourceAPI, used in that request's path and later
    /// handed to NovelDataManager by GameStartCheck.
    /// </summary>
    string exscenario_id;
    string MetaDataFileName;
    string MetaDataFilePath;
    /// <summary>
    /// Total badges expected versus reports received; Finish_DL_Character moves on to stills when
    /// the two are equal.
    /// </summary>
    int DL_Cnt_Character;
    int Fnish_Cnt_Character;
    int DL_Cnt_Still;
    int Fnish_Cnt_Still;
    /// <summary>
    /// Each flag turns true once its resource set has fully reported; GameStartCheck needs both.
    /// </summary>
    bool DL_BackGround_Flg;
    int DL_Resource_backgorund_Cnt;
    int DL_Fin_Resource_backgorund_Cnt;
    bool DL_Portrait_Flg;
    int DL_Resource_portrait_Cnt;
    int DL_Fin_Resource_portrait_Cnt;

    /// <summary>
    /// Picks the starting texture size in TextureLoad.
    /// </summary>
    enum TextureType
    {
        Still,
        CharaIcon
    }

    /// <summary>
    /// The dictionaries are created before the album request so tiles built from its reply have
    /// somewhere to be recorded.
    /// </summary>
    void Start()
    {
        Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
        Fade_Canvas_Ctr = GameObject.Find("FadeCanvas").GetComponent<FadeCanvasCtr>();
        Message_Canvas_Ctr = GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>();
        Fade_Canvas_Ctr.StartFadeIn();
        Collection_Open = new Dictionary<string, bool>();
        Collection_GetBookID = new Dictionary<string, string>();
        Collection_GetChapterID = new Dictionary<string, string>();
        Collection_ExScenarioID = new Dictionary<string, string>();
        Collection_Access = new Dictionary<string, bool>();
        Collection_GetChapterNumber = new Dictionary<string, int>();
        GetAlbumContent();
    }

    /// <summary>
    /// First download phase: every character counts as one report, whether it needs a download, is
    /// already cached or has no badge at all.
    /// </summary>
    void CheckResourceCharacter()
    {
        if (AlbumJSON["characters"].Count != 0)
        {
            // The total is set before the loop because cached entries report synchronously; with 2
            // characters, one cached and one to download, the cached report brings the count to 1
            // of 2, and the download callback brings it to 2, which starts the still phase.
            DL_Cnt_Character = AlbumJSON["characters"].Count;

            foreach (JSONObject o in AlbumJSON["characters"].list)
            {
                if (!o["character_badge_file_name"].IsNull)
                {
                    FilePath = Application.persistentDataPath + "/resource/texture/adventure/album/" + o["character_badge_file_name"].str;

                    if (!File.Exists(FilePath))
                    {
                        DL_CharacterResouce(o["character_badge_url"].str, o["character_badge_file_name"].str);
                    }
                    else
                    { 
                        Finish_DL_Character(TextureRequestCtr.TextureType.Album, string.Empty);
                    }
                }
                else
                {
                    // A character without a badge has nothing to download and counts as done.
                    Finish_DL_Character(TextureRequestCtr.TextureType.Album, string.Empty);
                }
            }
        }
        else
        {
            // With no characters there is nothing to download, so building runs at once and only
            // destroys the templates; the still phase never runs.
            CreateCharacter();
        }        
    }

    /// <summary>
    /// Second download phase, entered only once every character has reported; its last report
    /// builds the screen.
    /// </summary>
    void CheckResourceStill()
    {
        // All chapters across all characters are summed before any report, so a synchronous cached
        // report cannot match a partial total.
        foreach(JSONObject o in AlbumJSON["characters"].list)
        {
            DL_Cnt_Still += o["chapters"].Count;
        }

        // With no chapters at all nothing reports, so the screen is built straight away.
        if (DL_Cnt_Still == 0)
        {
            Finish_DL_Still(TextureRequestCtr.TextureType.Album, string.Empty);
        }

        foreach (JSONObject o in AlbumJSON["characters"].list)
        {
            if (o["chapters"].Count != 0)
            {
                foreach (JSONObject so in o["chapters"].list)
                {
                    // A null still URL means the chapter has no still and counts as done;
                    // otherwise whether a file named still_file_name exists decides between
                    // downloading and reporting at once.
                    if (!so["still_file_url"].IsNull)
                    {
                        FilePath = Application.persistentDataPath + "/resource/texture/adventure/album/" + so["still_file_name"].str;

                        if (!File.Exists(FilePath))
                        {
                            DL_StillResource(so["still_file_url"].str, so["still_file_name"].str);
                        }
                        else
                        {
                            Finish_DL_Still(TextureRequestCtr.TextureType.Album, string.Empty);
                        }
                    }
                    else
                    {
                        Finish_DL_Still(TextureRequestCtr.TextureType.Album, string.Empty);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one page and one page mark per character, then hands each character's chapters to
    /// CreateAlbum, and finally configures the flick view over the pages.
    /// </summary>
    void CreateCharacter()
    {
        if (AlbumJSON["characters"].Count != 0)
        {
            int mark_cre_cnt = 0;

            foreach (JSONObject o in AlbumJSON["characters"].list)
            {
                GameObject copy = Instantiate(CharacterTempleteObj);
                copy.transform.SetParent(CharaCterContentTrns, false);
                copy.name = o["id"].str;
                copy.transform.Find("CharacterDiscri/CharacterNameText").GetComponent<Text>().text = GameData.UnEscape(o["name"].str);
                // Birthday month and day are JSON numbers, so 3 and 14 show as "3 / 14".
                copy.transform.Find("CharacterDiscri/DiscriptionBox/BarthDay/Text").GetComponent<Text>().text = string.Format("{0} / {1}", o["birthdayMonth"].n, o["birthdayDay"].n);
                copy.transform.Find("CharacterDiscri/DiscriptionBox/BloodType/Text").GetComponent<Text>().text = GameData.UnEscape(o["bloodtype"].str);
                copy.transform.Find("CharacterDiscri/DiscriptionBox/Height/Text").GetComponent<Text>().text = GameData.UnEscape(o["height"].str);
                copy.transform.Find("CharacterDiscri/DiscriptionBox/Hobby/Text").GetComponent<Text>().text = GameData.UnEscape(o["hobby"].str);
                // With no badge file the thumbnail keeps the template's texture, yet it is still
                // made visible below.
                if (!o["character_badge_file_name"].IsNull)
                {
                    copy.transform.Find("CharacterDiscri/Thum").GetComponent<RawImage>().texture = TextureLoad(TextureType.CharaIcon, o["character_badge_file_name"].str);
                }
                copy.transform.Find("FrameImg").gameObject.SetActive(true);
                copy.transform.Find("CharacterDiscri/Thum").gameObject.SetActive(true);

                GameObject mark = Instantiate(MarkTempleteObj);
                mark.transform.SetParent(MarkAreaTrns, false);
                // Marks are named by their zero-based page index: 3 characters give marks "0", "1"
                // and "2".
                mark.name = mark_cre_cnt.ToString();
                mark.SetActive(true);
                mark_cre_cnt++;

                // A character with no chapters gets no tiles, and AlbumContentTrns is left
                // pointing at the previous character's content.
                if (o["chapters"].Count != 0)
                {
                    AlbumContentTrns = copy.transform.Find("FrameImg/AlbumScrollView/Content").transform;
                    CreateAlbum(o["chapters"]);
                }
            }

            // The maximum page index is the mark count minus one, so 3 characters give pages 0 to
            // 2, starting at 0.
            CharaCterContentTrns.GetComponent<FlickViewChangeCtr>().Flick_content = FlickViewChangeCtr.FlickContent.Chapter;
            CharaCterContentTrns.GetComponent<FlickViewChangeCtr>().ContentMaxNumber = mark_cre_cnt - 1;
            CharaCterContentTrns.GetComponent<FlickViewChangeCtr>().ContentNowNumber = 0;
            CharaCterContentTrns.GetComponent<FlickViewChangeCtr>().SetDefaultPosition();
            // Templates are destroyed only after the loop, because every page and mark is cloned
            // from them.
            Destroy(CharacterTempleteObj);
            Destroy(MarkTempleteObj);
        }
        else
        {
            // With no characters none of the three templates is used, so all are removed.
            Destroy(CharacterTempleteObj);
            Destroy(MarkTempleteObj);
            Destroy(AlbumTempleteObj);
        }
    }

    /// <summary>
    /// Builds one tile per chapter under AlbumContentTrns, choosing its thumbnail and buttons from
    /// whether the chapter is opened, has a still and has a parent chapter, and recording what the
    /// click handlers will need.
    /// </summary>
    void CreateAlbum(JSONObject json)
    {
        foreach (JSONObject o in json.list)
        {
            GameObject copy = Instantiate(AlbumTempleteObj);
            copy.transform.SetParent(AlbumContentTrns, false);
            // A book named "Book A" with chapter number 2 gives "Book A Chapter2".
            copy.transform.Find("Text").GetComponent<Text>().text = string.Format("{0} Chapter{1}", GameData.UnEscape(o["book_name"].str), GameData.UnEscape(o["chapter"].n.ToString()));
            // アンロック済み
            if (o["opened"].b)
            {
                // カットシーンあり
                if (o["chapterHasStill"].b)
                {
                    copy.transform.Find("AlbumThum").GetComponent<RawImage>().texture = TextureLoad(TextureType.Still, o["still_file_name"].str);
                    copy.transform.Find("AlbumThum/ExpansionImg").gameObject.SetActive(true);
                    copy.transform.Find("AlbumThum/Label").gameObject.SetActive(false);
                    // The tile takes the collectionId as its name, because the click handlers look
                    // tiles up by the clicked object's name or the thumbnail's parent name.
                    copy.name = o["collectionId"].str;

                    // 親ストーリーが無い
                    if(o["parentChapterId"].IsNull)
                    {
                        // An opened still with no parent chapter gets no read button and no
                        // dictionary entries; its thumbnail can only zoom.
                        Destroy(copy.transform.Find("ReadBtn").gameObject);
                    }
                    else
                    {
                        copy.transform.Find("ReadBtn").gameObject.SetActive(true);
                        Collection_Open.Add(o["collectionId"].str, true);
                        Collection_ExScenarioID.Add(o["collectionId"].str, o["chapterId"].str);
                    }
                }
                // カットシーン無し
                else
                {
                    copy.transform.Find("AlbumThum").GetComponent<RawImage>().texture = Open_Scenario_Only_Img;
                    // Removing the Button makes a scenario-only thumbnail unclickable, so the read
                    // button is its only action.
                    Destroy(copy.transform.Find("AlbumThum").GetComponent<Button>());
                    copy.transform.Find("AlbumThum/ExpansionImg").gameObject.SetActive(false);
                    copy.transform.Find("AlbumThum/Label").gameObject.SetActive(true);
                    copy.name = o["collectionId"].str;
                    Collection_Open.Add(o["collectionId"].str, true);
                    Collection_ExScenarioID.Add(o["collectionId"].str, o["chapterId"].str);
                }
            }
            // アンロック未開放
            else
            {
                // カットシーンあり
                if (o["chapterHasStill"].b)
                {
                    copy.transform.Find("AlbumThum").GetComponent<RawImage>().texture = NoOpen_Still_Img;
                    copy.transform.Find("AlbumThum/ExpansionImg").gameObject.SetActive(true);
                    copy.transform.Find("AlbumThum/Label").gameObject.SetActive(false);
                    copy.name = o["collectionId"].str;
                    // A locked still without a parent keeps its thumbnail button, so a click
                    // reaches the locked branch of OnClickExpansionStill.
                    if (o["parentChapterId"].IsNull)
                    {
                        Destroy(copy.transform.Find("ReadBtn").gameObject);
                        Collection_Open.Add(o["collectionId"].str, false);
                        Collection_GetBookID.Add(o["collectionId"].str, o["book_id"].str);
                        Collection_GetChapterID.Add(o["collectionId"].str, o["chapterId"].str);
                        Collection_Access.Add(o["collectionId"].str, o["isAccessibleParentChapter"].b);
                        Collection_GetChapterNumber.Add(o["collectionId"].str, (int)o["chapter"].n);
                    }
                    else
                    {
                        // A locked still with a parent loses its thumbnail button; the read button
                        // becomes its only action.
                        Destroy(copy.transform.Find("AlbumThum").GetComponent<Button>());
                        copy.transform.Find("ReadBtn").gameObject.SetActive(true);
                        Collection_Open.Add(o["collectionId"].str, false);
                        Collection_GetBookID.Add(o["collectionId"].str, o["book_id"].str);
                        Collection_GetChapterID.Add(o["collectionId"].str, o["chapterId"].str);
                        Collection_Access.Add(o["collectionId"].str, o["isAccessibleParentChapter"].b);
                        Collection_GetChapterNumber.Add(o["collectionId"].str, (int)o["chapter"].n);
                    }
                }
                // カットシーン無し
                else
                {
                    copy.transform.Find("AlbumThum").GetComponent<RawImage>().texture = NoOpen_Scenario_Only_Img;
                    Destroy(copy.transform.Find("AlbumThum").GetComponent<Button>());
                    copy.transform.Find("AlbumThum/ExpansionImg").gameObject.SetActive(false);
                    copy.transform.Find("AlbumThum/Label").gameObject.SetActive(true);
                    copy.name = o["collectionId"].str;
                    Collection_Open.Add(o["collectionId"].str, false);
                    Collection_GetBookID.Add(o["collectionId"].str, o["book_id"].str);
                    Collection_GetChapterID.Add(o["collectionId"].str, o["chapterId"].str);
                    Collection_Access.Add(o["collectionId"].str, o["isAccessibleParentChapter"].b);
                    Collection_GetChapterNumber.Add(o["collectionId"].str, (int)o["chapter"].n);
                }
            }

            // The tile is shown only after all its parts are set.
            copy.SetActive(true);
        }

        // Unity destroys objects at the end of the frame, so later CreateAlbum calls in the same
        // CreateCharacter loop can still clone this template.
        Destroy(AlbumTempleteObj);
        // Runs on every CreateAlbum call, scaling the whole album in again from 0.75.
        Animation(this.gameObject);
    }

    void Animation(GameObject obj)
    {
        // Scales the object from 0.75 back to its current scale over half a second, overshooting
        // slightly before settling.
        iTween.ScaleFrom(obj, iTween.Hash(
            "x", 0.75f,
            "y", 0.75f,
            "time", 0.5f,
            "easeType", iTween.EaseType.easeOutBack
        ));
    }

    /// <summary>
    /// Reads an image from the album folder into a new texture; the file must already exist, which
    /// the download phases arrange before building starts.
    /// </summary>
    Texture2D TextureLoad(TextureType type, string name)
    {
        Texture2D tex = null;

        switch(type)
        {
            case TextureType.Still:
                // These sizes only seed the texture; LoadImage replaces them with the image's own
                // size.
                tex = new Texture2D(184, 324);
                break;
            case TextureType.CharaIcon:
                tex = new Texture2D(260, 348);
                break;
        }

        FilePath = Application.persistentDataPath + "/resource/texture/adventure/album/" + name;
        // FileMode.Open throws if the file is missing, so a badge or still that failed to download
        // stops the build here.
        FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
        BinaryReader bin = new BinaryReader(fs);
        byte[] rb = bin.ReadBytes((int)bin.BaseStream.Length);
        bin.Close();
        fs.Dispose();
        fs = null;

        if (rb != null)
        {
            tex.LoadImage(rb);
        }

        return tex;
    }

    /// <summary>
    /// Called by whichever resource set finishes second; the first call finds the other flag still
    /// false and does nothing.
    /// </summary>
    void GameStartCheck()
    {
        if (DL_Portrait_Flg && DL_BackGround_Flg)
        {
            NovelDataManager.ExScenario = true;
            NovelDataManager.ExScenario_ID = exscenario_id;
            NovelDataManager.ExScenario_Line_Cnt = 0;
            NovelDataManager.AlbumExScenario = true;
            GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>().CallMainCanvasPrefab(MainCanvasCtr.MainPage.NovelPage, true, false, FadeCanvasCtr.Popup.None);
        }
    }

    /// <summary>
    /// CreateText creates or empties the file and the writer is closed so WriteAllText can replace
    /// the contents with text.
    /// </summary>
    void MetaTextSave(string path, string text)
    {
        var sw = File.CreateText(path);
        sw.Close();
        File.WriteAllText(path, text);
        sw.Close();
    }

    /// <summary>
    /// Reads the whole file as UTF-8; the caller compares it exactly with the server's updated_at
    /// string.
    /// </summary>
    string MetaTextRead(string path)
    {
        string data = string.Empty;
        FileInfo fi = new FileInfo(path);

        using (StreamReader sr = new StreamReader(fi.OpenRead(), Encoding.UTF8))
        {
            data = sr.ReadToEnd();
            sr.Close();
        }

        return data;
    }

    /// <summary>
    /// Re-enables flicking on the book choice screen when one is open, then removes the album.
    /// </summary>
    public void OnClickClose()
    {
        if(GameObject.Find("SubCanvas/BookChoice"))
        {
            GameObject.Find("SubCanvas/BookChoice").GetComponent<BookChoiceCtr>().FlickActive();
        }
        
        Destroy(this.gameObject);
    }

    public void OnClickZoomClose()
    {
        ZoomStillObj.SetActive(false);
    }

    /// <summary>
    /// Handles a thumbnail click: an unlocked still opens the zoom view, a locked one shows a
    /// prompt.
    /// </summary>
    public void OnClickExpansionStill(RawImage raw)
    {
        // A locked still is recognised only by its texture's name.
        if(raw.texture.name != "album_still_lock")
        {
            ZoomStillObj.transform.Find("Frame/Still").GetComponent<RawImage>().texture = raw.texture;
            ZoomStillObj.SetActive(true);
            Animation(ZoomStillObj);
        }
        else
        {
            // The thumbnail's parent is the tile, whose name is its collectionId;
            // Collection_Access has entries only for locked tiles, so any other name throws here.
            string name = raw.transform.parent.name;

            // シナリオ解放済み
            if (Collection_Access[name])
            {
                // The book and chapter to jump to are stored on the message canvas before the
                // yes/no popup opens.
                Message_Canvas_Ctr.Jump_Book_ID = Collection_GetBookID[name];
                Message_Canvas_Ctr.Jump_Chapter_Number = Collection_GetChapterNumber[name];
                Message_Canvas_Ctr.ActivePopup(MessageCanvasCtr.MessageType.Album, GameData.UI_Label("common_check_title"),
                GameData.UI_Label("album_cgs_lock"), GameData.UI_Label("common_yes_btn"), GameData.UI_Label("common_no_btn"));
            }
            // シナリオ未解放
            else
            {
                Message_Canvas_Ctr.ActivePopup(MessageCanvasCtr.MessageType.NoMoveAlbum, GameData.UI_Label("common_check_title"),
                GameData.UI_Label("album_no_read"), GameData.UI_Label("common_yes_btn"), string.Empty);
            }
        }
    }

    /// <summary>
    /// Handles a read button: an opened chapter starts fetching its scenario resources, a locked
    /// one shows a prompt.
    /// </summary>
    public void OnClickReadbtn(GameObject obj)
    {
        string name = obj.name;

        // 開放済み
        if (Collection_Open[name])
        {
            // Set before GetResourceAPI because that request's path and GameStartCheck both read
            // it.
            exscenario_id = Collection_ExScenarioID[name];
            GetResourceAPI();
        }
        // 未開放
        else
        {
            // シナリオ解放済み
            if(Collection_Access[name])
            {
                // Same jump setup as in the locked-still prompt, with the scenario-lock message
                // instead.
                Message_Canvas_Ctr.Jump_Book_ID = Collection_GetBookID[name];
                Message_Canvas_Ctr.Jump_Chapter_Number = Collection_GetChapterNumber[name];
                Message_Canvas_Ctr.ActivePopup(MessageCanvasCtr.MessageType.Album, GameData.UI_Label("common_check_title"),
                GameData.UI_Label("album_scenario_lock"), GameData.UI_Label("common_yes_btn"), GameData.UI_Label("common_no_btn"));
            }
            // シナリオ未解放
            else
            {
                Message_Canvas_Ctr.ActivePopup(MessageCanvasCtr.MessageType.NoMoveAlbum, GameData.UI_Label("common_check_title"),
                GameData.UI_Label("album_no_read"), GameData.UI_Label("common_yes_btn"), string.Empty);
            }
        }
    }

    /// <summary>
    /// The request object is a new scene object; its callback feeds CallBackGetAlbum, which starts
    /// the download phases.
    /// </summary>
    void GetAlbumContent()
    {
        GameObject obj = new GameObject("Album_API");
        ServerRequestCtr conn = obj.AddComponent<ServerRequestCtr>();
        conn.ApiCallback += CallBackGetAlbum;
        WWWForm form = new WWWForm();
        conn.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.titles, form, GameData.Access_Token, "/" + Title_ID + "/albums", true);
    }

    /// <summary>
    /// Each badge download gets its own object; its callback is the same counter that cached badges
    /// report to.
    /// </summary>
    void DL_CharacterResouce(string url, string file_name)
    {
        GameObject obj = new GameObject();
        TextureRequestCtr tex_request = obj.AddComponent<TextureRequestCtr>();
        tex_request.TextureDL_Callback += Finish_DL_Character;
        tex_request.SetTextureRequest(TextureRequestCtr.TextureType.Album, url, file_name, false);
    }

    /// <summary>
    /// Same pattern for stills, reporting to Finish_DL_Still.
    /// </summary>
    void DL_StillResource(string url, string file_name)
    {
        GameObject obj = new GameObject();
        TextureRequestCtr tex_request = obj.AddComponent<TextureRequestCtr>();
        tex_request.TextureDL_Callback += Finish_DL_Still;
        tex_request.SetTextureRequest(TextureRequestCtr.TextureType.Album, url, file_name, false);
    }

    /// <summary>
    /// Requests the resource list of the chapter in exscenario_id; the reply is handled by
    /// CallBackChaptersAPI.
    /// </summary>
    void GetResourceAPI()
    {
        GameObject obj = new GameObject("Chapter_Resources_API");
        ServerRequestCtr conn = obj.AddComponent<ServerRequestCtr>();
        conn.ApiCallback += CallBackChaptersAPI;
        WWWForm form = new WWWForm();
        conn.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.chapters, form, GameData.Access_Token, "/" + exscenario_id + "/resources", true);
    }

    #region CallBack
    /// <summary>
    /// A null reply leaves the screen empty, since nothing after this point runs.
    /// </summary>
    void CallBackGetAlbum(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            AlbumJSON = json["data"];
            CheckResourceCharacter();
        }
    }

    /// <summary>
    /// Counts one badge report, whether from a finished download or a direct call, and starts the
    /// still phase on the last one.
    /// </summary>
    void Finish_DL_Character(TextureRequestCtr.TextureType type, string path)
    {
        Fnish_Cnt_Character++;

        if (DL_Cnt_Character == Fnish_Cnt_Character)
        {
            CheckResourceStill();
        }
    }

    void Finish_DL_Still(TextureRequestCtr.TextureType type, string path)
    {
        // With zero chapters the single report made by CheckResourceStill must not count, so 0
        // equals 0 and building starts; with 3 chapters the third report makes 3 equal 3.
        if (DL_Cnt_Still != 0)
        {
            Fnish_Cnt_Still++;
        }
        
        if (DL_Cnt_Still == Fnish_Cnt_Still)
        {
            CreateCharacter();
        }
    }

    /// <summary>
    /// Checks each background and portrait against its cached file and meta timestamp, downloading
    /// what is missing or stale and counting the rest as done; both totals are set before either
    /// loop so synchronous reports cannot finish a set early.
    /// </summary>
    void CallBackChaptersAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            JSONObject BackGround = null;
            JSONObject Portrait = null;
            GameObject GetObj = null;

            if (json["data"]["backgrounds"] != null)
            {
                BackGround = json["data"]["backgrounds"];
                DL_Resource_backgorund_Cnt = BackGround.Count;
            }
            if (json["data"]["portraits"] != null)
            {
                Portrait = json["data"]["portraits"];
                DL_Resource_portrait_Cnt = Portrait.Count;
            }

            if (BackGround != null)
            {
                if (BackGround.Count != 0)
                {
                    foreach (JSONObject o in BackGround.list)
                    {
                        if (!o["id"].IsNull)
                        {
                            FilePath = Application.persistentDataPath + "/resource/texture/adventure/background/" + o["id"].str;
                            // The meta file name is the id with dots replaced, so "bg01.png" is
                            // tracked by "meta/bg01_png.txt".
                            MetaDataFileName = o["id"].str.Replace(".", "_") + ".txt";
                            MetaDataFilePath = Application.persistentDataPath + "/resource/texture/adventure/background/meta/" + MetaDataFileName;

                            // Three cases: no texture, so download; a texture without meta, which
                            // is treated as stale; or a texture whose meta differs from
                            // updated_at, which is re-downloaded, while a match counts as done.
                            if (!File.Exists(FilePath))
                            {
                                GetObj = GameObject.Find("Download_BackGround");
                                if (GetObj == null)
                                {
                                    GetObj = new GameObject("Download_BackGround");
                                }

                                // The timestamp is written before the download finishes, so the
                                // meta file already reflects the new version.
                                MetaTextSave(MetaDataFilePath, o["updated_at"].str);

                                // Only downloads for missing files are grouped under the shared
                                // download parent; the two re-download branches leave their
                                // objects at the scene root.
                                GameObject copy = new GameObject(o["id"].str);
                                copy.transform.SetParent(GetObj.transform, false);
                                TextureRequestCtr tex_request = copy.AddComponent<TextureRequestCtr>();
                                tex_request.TextureDL_Callback += CallBackBackGroundResourceAPI;
                                tex_request.SetTextureRequest(TextureRequestCtr.TextureType.BackGround, o["resource_url"].str, o["id"].str, true);
                            }
                            else if (!File.Exists(MetaDataFilePath))
                            {
                                File.Delete(FilePath);
                                MetaTextSave(MetaDataFilePath, o["updated_at"].str);
                                GameObject copy = new GameObject(o["id"].str);
                                TextureRequestCtr tex_request = copy.AddComponent<TextureRequestCtr>();
                                tex_request.TextureDL_Callback += CallBackBackGroundResourceAPI;
                                tex_request.SetTextureRequest(TextureRequestCtr.TextureType.BackGround, o["resource_url"].str, o["id"].str, true);
                            }
                            else
                            {
                                string meta_data = MetaTextRead(MetaDataFilePath);
                                if (meta_data != o["updated_at"].str)
                                {
                                    File.Delete(FilePath);
                                    MetaTextSave(MetaDataFilePath, o["updated_at"].str);
                                    GameObject copy = new GameObject(o["id"].str);
                                    TextureRequestCtr tex_request = copy.AddComponent<TextureRequestCtr>();
                                    tex_request.TextureDL_Callback += CallBackBackGroundResourceAPI;
                                    tex_request.SetTextureRequest(TextureRequestCtr.TextureType.BackGround, o["resource_url"].str, o["id"].str, true);
                                }
                                else
                                {
                                    CallBackBackGroundResourceAPI(TextureRequestCtr.TextureType.BackGround, string.Empty);
                                }
                            }
                        }
                        else
                        {
                            // An entry without an id has nothing to download and counts as done.
                            CallBackBackGroundResourceAPI(TextureRequestCtr.TextureType.BackGround, string.Empty);
                        }
                    }
                }
                else
                {
                    // An empty list has nothing to wait for, so the background set is done at
                    // once.
                    DL_BackGround_Flg = true;
                    Debug.Log("背景リソースなし");
                    GameStartCheck();
                }
            }
            else
            {
                DL_BackGround_Flg = true;
                Debug.Log("背景リソースなし");
                GameStartCheck();
            }

            // Portraits are handled after backgrounds in the same call, so if every background was
            // cached, the last portrait report is what starts the scenario.
            if (Portrait != null)
            {
                if (Portrait.Count != 0)
                {
                    foreach (JSONObject o in Portrait.list)
                    {
                        if (!o["id"].IsNull)
                        {
                            // Same path, meta and timestamp rules as for backgrounds, under the
                            // portrait folder.
                            FilePath = Application.persistentDataPath + "/resource/texture/adventure/portrait/" + o["id"].str;
                            MetaDataFileName = o["id"].str.Replace(".", "_") + ".txt";
                            MetaDataFilePath = Application.persistentDataPath + "/resource/texture/adventure/portrait/meta/" + MetaDataFileName;

                            if (!File.Exists(FilePath))
                            {
                                GetObj = GameObject.Find("Download_Portrait");
                                if (GetObj == null)
                                {
                                    GetObj = new GameObject("Download_Portrait");
                                }

                                MetaTextSave(MetaDataFilePath, o["updated_at"].str);

                                GameObject copy = new GameObject(o["id"].str);
                                copy.transform.SetParent(GetObj.transform, false);
                                TextureRequestCtr tex_request = copy.AddComponent<TextureRequestCtr>();
                                tex_request.TextureDL_Callback += CallBackPortraitResourceAPI;
                                tex_request.SetTextureRequest(TextureRequestCtr.TextureType.Portrait, o["resource_url"].str, o["id"].str, true);
                            }
                            else if (!File.Exists(MetaDataFilePath))
                            {
                                File.Delete(FilePath);
                                MetaTextSave(MetaDataFilePath, o["updated_at"].str);
                                GameObject copy = new GameObject(o["id"].str);
                                TextureRequestCtr tex_request = copy.AddComponent<TextureRequestCtr>();
                                tex_request.TextureDL_Callback += CallBackPortraitResourceAPI;
                                tex_request.SetTextureRequest(TextureRequestCtr.TextureType.Portrait, o["resource_url"].str, o["id"].str, true);
                            }
                            else
                            {
                                string meta_data = MetaTextRead(MetaDataFilePath);

                                if (meta_data != o["updated_at"].str)
                                {
                                    File.Delete(FilePath);
                                    MetaTextSave(MetaDataFilePath, o["updated_at"].str);
                                    GameObject copy = new GameObject(o["id"].str);
                                    TextureRequestCtr tex_request = copy.AddComponent<TextureRequestCtr>();
                                    tex_request.TextureDL_Callback += CallBackPortraitResourceAPI;
                                    tex_request.SetTextureRequest(TextureRequestCtr.TextureType.Portrait, o["resource_url"].str, o["id"].str, true);
                                }
                                else
                                {
                                    CallBackPortraitResourceAPI(TextureRequestCtr.TextureType.Portrait, string.Empty);
                                }
                            }
                        }
                        else
                        {
                            // An entry without an id has nothing to download and counts as done.
                            CallBackPortraitResourceAPI(TextureRequestCtr.TextureType.Portrait, string.Empty);
                        }
                    }
                }
                else
                {
                    DL_Portrait_Flg = true;
                    Debug.Log("立ち絵リソースなし");
                    GameStartCheck();
                }
            }
            else
            {
                DL_Portrait_Flg = true;
                Debug.Log("立ち絵リソースなし");
                GameStartCheck();
            }
        }
    }

    /// <summary>
    /// Counts one background report and marks the set done when the count reaches the total from
    /// CallBackChaptersAPI.
    /// </summary>
    void CallBackBackGroundResourceAPI(TextureRequestCtr.TextureType type, string path)
    {
        DL_Fin_Resource_backgorund_Cnt++;

        if (DL_Resource_backgorund_Cnt == DL_Fin_Resource_backgorund_Cnt)
        {
            DL_BackGround_Flg = true;
            Debug.Log("背景画像完了");
            GameStartCheck();
        }
    }

    /// <summary>
    /// Same counting for portraits, against the portrait total.
    /// </summary>
    void CallBackPortraitResourceAPI(TextureRequestCtr.TextureType type, string path)
    {
        DL_Fin_Resource_portrait_Cnt++;

        if (DL_Resource_portrait_Cnt == DL_Fin_Resource_portrait_Cnt)
        {
            DL_Portrait_Flg = true;
            Debug.Log("立ち絵画像完了");
            GameStartCheck();
        }
    }
    #endregion
}
