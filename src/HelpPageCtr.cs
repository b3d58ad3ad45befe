/*
 * Fetches the list of support entries from the server and builds one row per entry by copying a
 * template. Each row's GameObject name holds the entry id. Clicking a row copies its title into
 * the detail panel and requests that entry's html page. A non-null reply then shows the back
 * button and slides the detail panel in. The back button clears the web view and slides the panel
 * out again.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpPageCtr : MonoBehaviour
{
    public GameObject MoreHelp;
    public GameObject BackBtnObj;
    public GameObject TempleteObj;

    public Transform ContentTrans;

    public WebViewCtr Web_View_Ctr;


    void Start()
    {
        if (BackBtnObj.activeSelf)
        {
            BackBtnObj.SetActive(false);
        }

        HelpContentGet();
    }

    void HelpContentGet()
    {
        GameObject server = new GameObject("Help_API");
        ServerRequestCtr server_request_ctr = server.AddComponent<ServerRequestCtr>();
        // The callback is subscribed before SetServerRequest, so the reply is received even if it
        // arrives at once.
        server_request_ctr.ApiCallback += CallBackHelpAPI;
        WWWForm parameters = new WWWForm();
        server_request_ctr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.supports, parameters, GameData.Access_Token, string.Empty, Connecting: true);
    }

    void CallBackHelpAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if(json != null)
        {
            if(json["data"]["supports"].Count != 0)
            {
                foreach (JSONObject support in json["data"]["supports"].list)
                {
                    GameObject help_templete_obj = Object.Instantiate(TempleteObj);
                    help_templete_obj.transform.SetParent(ContentTrans, false);
                    // The row name carries the entry id, which OnClickMoreReadBtn reads back to
                    // build the detail request.
                    help_templete_obj.name = support["id"].str;
                    help_templete_obj.transform.Find("TitleText").GetComponent<Text>().text = support["name"].str;
                    help_templete_obj.SetActive(true);
                }
                // The template is destroyed after the copies are made, whether or not the list was
                // empty.
                Object.Destroy(TempleteObj);
            }
            else
            {
                Object.Destroy(TempleteObj);
            }

        }
    }

    void HelpMoreContentGet(string help_id)
    {
        GameObject server = new GameObject("Help_More_API");
        ServerRequestCtr server_request_ctr = server.AddComponent<ServerRequestCtr>();
        server_request_ctr.ApiCallback += CallBackHelpMoreAPI;
        WWWForm parameters = new WWWForm();
        // The id is appended to the same supports endpoint; an id of 12 gives the path suffix
        // "/12/html".
        server_request_ctr.SetServerRequest(ServerRequestCtr.RequestType.Get, ServerRequestCtr.Api.supports, parameters, GameData.Access_Token, "/" + help_id + "/html", Connecting: true);
    }

    void CallBackHelpMoreAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if(json != null)
        {
            // Only a non-null reply is required here; the reply's content is not read, and the web
            // view is handed an empty string.
            Web_View_Ctr.SetNews(string.Empty);
            BackBtnObj.SetActive(true);
            MoreHelp.GetComponent<Animation>().Play("More_Help_Go");
        }
    }



    public void OnClickMoreReadBtn(GameObject obj)
    {
        // The title shown on the clicked row is copied into the detail panel's title box before
        // the request goes out.
        string title_text = obj.transform.Find("TitleText").GetComponent<Text>().text;
        MoreHelp.transform.Find("TitleBox/TitleText").GetComponent<Text>().text = title_text;
        HelpMoreContentGet(obj.name);
    }

    public void OnClickBackBtn()
    {
        Web_View_Ctr.ClearWebView();
        BackBtnObj.SetActive(false);
        MoreHelp.GetComponent<Animation>().Play("More_Help_Back");
    }

    public void OnClickHomeBtn()
    {
        MainCanvasCtr main_canvas_ctr = GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>();
        main_canvas_ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, false, false, FadeCanvasCtr.Popup.None);
    }
}
