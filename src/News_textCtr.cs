/*
 * Fetches the news posts and builds one row per post from a template, showing its title, the part
 * of the date text before '~' and a new mark when the post is unread. Clicking a row copies its
 * title and description into a detail panel, hides its new mark, posts a read notice and slides
 * the panel in. The back button slides the panel out. The loading indicator is shown in Start and
 * hidden when the list reply arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class News_textCtr : MonoBehaviour
{

    /// <summary>
    /// A static reference found by name once and shared across instances.
    /// </summary>
    static ConnectingCanvasCtr Conect_Ctr;
    /// <summary>
    /// Set only when the reply holds at least one post; NewsDescriCheck searches it by id.
    /// </summary>
    JSONObject News_JSON;

    public GameObject TempleteObj;

    public Transform ContentTrns;

    public GameObject BackBtnObj;

    public GameObject MoreNewsObj;
    public Text MoreDescriText;



    void Awake()
    {
        if (BackBtnObj.activeSelf)
        {
            BackBtnObj.SetActive(false);
        }

        if(Conect_Ctr == null)
        {
            Conect_Ctr = GameObject.Find("ConnectingCanvas").GetComponent<ConnectingCanvasCtr>();
        }
    }

    // Use this for initialization
    void Start()
    {
        Conect_Ctr.ActiveCreateing(true);

        NewsContentGet();
    }

    void NewsDescriCheck(string id)
    {
        // Scans every post, so if ids repeat the last match sets the description.
        foreach (JSONObject News in News_JSON.list)
        {
            if (id == News["id"].str)
            {
                MoreDescriText.text = GameData.UnEscape(News["description"].str);
            }
        }
    }

    public void OnClickCloseBtn()
    {
        MainCanvasCtr main_canvas_ctr = GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>();
        main_canvas_ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, false, false, FadeCanvasCtr.Popup.None);
    }


    public void OnClickMoreBtn(GameObject Obj)
    {
        string target_name = Obj.transform.Find("TitleText").GetComponent<Text>().text;
        MoreNewsObj.transform.Find("TitleBox/TitleText").GetComponent<Text>().text = target_name;

        // The new mark is hidden locally at once, without waiting for the read post to finish.
        Obj.transform.Find("NewMarkImg").gameObject.SetActive(false);

        NewsDescriCheck(Obj.name);

        // The post id is appended as "/id" to the read endpoint, and no callback is registered.
        PostNewsRead(Obj.name);

        BackBtnObj.SetActive(true);
        MoreNewsObj.GetComponent<Animation>().Play("More_News_Go");
    }

    public void OnClickBackkBtn()
    {
        BackBtnObj.SetActive(false);
        MoreNewsObj.GetComponent<Animation>().Play("More_News_Back");
    }



    void NewsContentGet()
    {
        GameObject server = new GameObject("News_API");
        ServerRequestCtr server_request_ctr = server.AddComponent<ServerRequestCtr>();
        server_request_ctr.ApiCallback += CallBackNewsAPI;
        WWWForm parameters = new WWWForm();
        server_request_ctr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.posts, parameters, GameData.Access_Token, string.Empty, true);

    }

    void PostNewsRead(string news_id)
    {
        GameObject server = new GameObject("News_Read_API");
        ServerRequestCtr server_request_ctr = server.AddComponent<ServerRequestCtr>();
        WWWForm parameters = new WWWForm();
        server_request_ctr.SetServerRequest(ServerRequestCtr.RequestType.Post, ServerRequestCtr.Api.users_self_posts, parameters, GameData.Access_Token, "/" + news_id, false);

    }


    void CallBackNewsAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            if (json["data"]["posts"].Count != 0)
            {
                News_JSON = json["data"]["posts"];
                foreach (JSONObject news in json["data"]["posts"].list)
                {
                    GameObject news_templete_obj = Object.Instantiate(TempleteObj);
                    news_templete_obj.transform.SetParent(ContentTrns, false);
                    // The row name holds the post id, which OnClickMoreBtn passes on for the
                    // description lookup and the read post.
                    news_templete_obj.name = news["id"].str;
                    news_templete_obj.transform.Find("TitleText").GetComponent<Text>().text = GameData.UnEscape(news["name"].str);
                    // Keeps only the text before the first '~'; "A~B" gives "A".
                    news_templete_obj.transform.Find("DayText").GetComponent<Text>().text = GameData.UnEscape(news["available_on_time"].str.Substring(0, news["available_on_time"].str.IndexOf('~')));

                    if (news["is_read"].b)
                    {
                        news_templete_obj.transform.Find("NewMarkImg").gameObject.SetActive(false);
                    }
                    else
                    {
                        news_templete_obj.transform.Find("NewMarkImg").gameObject.SetActive(true);
                    }

                    news_templete_obj.SetActive(true);
                }
                // The template is destroyed after the copies are made, in both branches.
                Object.Destroy(TempleteObj);
            }
            else
            {
                Object.Destroy(TempleteObj);
            }
        }

        // This sits outside the null check, so the loading indicator is hidden even when the reply
        // is null.
        Conect_Ctr.ActiveCreateing(false);

    }

}
