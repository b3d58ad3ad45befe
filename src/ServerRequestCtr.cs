/*
 * Sends one authenticated HTTP request to the game server and routes the outcome to popups or a
 * callback. SetServerRequest stores the method, API, form, header suffix and URL suffix in fields,
 * then starts the ServerRequest coroutine. ServerRequest builds the request and races it against a
 * timeout coroutine. When the request finishes, it shows an error or maintenance popup, or passes
 * the parsed JSON to ApiCallback. Both coroutines end by disposing the request and destroying this
 * GameObject, so each request needs a new instance.
 */
using System.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

public class ServerRequestCtr : MonoBehaviour {

  /// <summary>
  /// Receives the API and the parsed body only for a 200 response without a meta field. It must be
  /// assigned before the response arrives and is skipped while null.
  /// </summary>
  public Action<Api, JSONObject> ApiCallback;
  public enum Api 
  {
    users, books, home, users_self, users_self_login,
    users_self_items ,users_self_albums,users_self_presents,
    users_self_posts, users_self_titles, users_self_chapters,
    users_self_books_status, chapters, titles, items,
    orders, posts, supports, ui_words
   };
  public enum RequestType { Post, Get ,Put };
  RequestType _type;
  Api _api;
  WWWForm _param;
  string _addUrl;
  string _addHeader;
  byte[] _byte;
  
  bool _connecting;

  /// <summary>
  /// Indexed by (int)Api, so the entries must stay in the same order as the enum. Each of the 19
  /// members maps to the path at its position, e.g. users_self_books_status to
  /// "users/self/books/status".
  /// </summary>
  static string[] API_PATHS =
  {
    "users","books","home","users/self","users/self/login",
    "users/self/items","users/self/albums","users/self/presents"
    ,"users/self/posts","users/self/titles","users/self/chapters",
    "users/self/books/status","chapters","titles","items","orders",
    "posts", "supports", "ui_words"
  };

  //API Response待ち時間
  float TimeOut_Time = 20f;
  //ネットワーク・メッセージ格納
  MessageCanvasCtr Message_Ctr;

  void Start()
  {
    Message_Ctr = GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>();
  }

  /// <summary>
  /// Stores the request settings in the fields that ServerRequest reads, which is why one instance
  /// handles one request. addUrl is appended after the API path, and addHeader after the base
  /// Authorization value. When Connecting is true, the connecting overlay is shown here and hidden
  /// in the success branch of ServerRequest.
  /// </summary>
  public void SetServerRequest(RequestType type, Api api, WWWForm param, string addHeader, 
                              string addUrl = "", bool Connecting = true)
  {
    _type = type;
    _api = api;
    _param = param;
    _addUrl = addUrl;
    _addHeader = addHeader;
    _connecting = Connecting;
    if (_connecting)
      GameObject.Find("ConnectingCanvas").GetComponent<ConnectingCanvasCtr>().ActiveConect(true);
    StartCoroutine("ServerRequest");
  }

  IEnumerator ServerRequest()
  {

    string Url = string.Empty;
    string Header_val = string.Empty;

    UnityWebRequest www = null;
    // Every type builds the same URL and header. For example, Get on users_self_items with addUrl
    // "/5" requests the base URL plus "users/self/items/5", with Authorization set to the base
    // header, a space, then addHeader.
    switch (_type)
    {
      case RequestType.Get:
        Url = TelravelManager.CurrentSercerUrl + API_PATHS[(int)_api] + _addUrl;
        Header_val = TelravelManager.CurrentSercerHeaders + " " + _addHeader;
        Debug.LogFormat("PushType : GET\nURL : {0}\n\n", Url);
        www = UnityWebRequest.Get(Url);
        www.SetRequestHeader("Authorization", Header_val);
      break;
      case RequestType.Post:
        Url = TelravelManager.CurrentSercerUrl + API_PATHS[(int)_api] + _addUrl;
        Header_val = TelravelManager.CurrentSercerHeaders + " " + _addHeader;
        Debug.LogFormat("PushType : POST\nURL : {0}\nParam : {1}\n\n", Url, Encoding.UTF8.GetString(_param.data));
        // Post and Put both read _param.data, so param cannot be null for them; Get ignores it.
        www = UnityWebRequest.Post(Url, _param);
        www.SetRequestHeader("Authorization", Header_val);
      break;
      case RequestType.Put:
        Url = TelravelManager.CurrentSercerUrl + API_PATHS[(int)_api] + _addUrl;
        Header_val = TelravelManager.CurrentSercerHeaders + " " + _addHeader;
        _byte = _param.data;
        // An empty form body is replaced by the two-character JSON string literal "" before the
        // PUT is sent.
        if(Encoding.UTF8.GetString(_byte) == string.Empty)
          _byte = Encoding.UTF8.GetBytes("\"\"");

        Debug.LogFormat("PushType : PUT\nURL : {0}\nParam(byte) : {1}\n\n", Url,  Encoding.UTF8.GetString(_byte));
        www = UnityWebRequest.Put(Url, _byte);
        www.SetRequestHeader("Authorization", Header_val);
      break;
    }

    //API RESPONSE タイムアウト開始
    StartCoroutine("ServerRequestTimeOut", www);
    // The timeout coroutine is started by name so that StopCoroutine with the same name can cancel
    // it once the request completes within TimeOut_Time seconds.
    yield return www.SendWebRequest();

    //API RESPONSE タイムアウト解除
    StopCoroutine("ServerRequestTimeOut");
    if (www.isNetworkError || www.isHttpError )
    {
      Debug.LogFormat("Error Message : {0}\nResponse Code : {1}\nCall Back Type : {2}\nCall Back API : {3}\nCall Back Json : {4}\n", www.error, www.responseCode, _type, _api, www.downloadHandler.text);

      // In debug mode the response body is unescaped and parsed, and if parsing succeeds its
      // error.message is appended to the HTTP error text. Outside debug mode, only a generic
      // description label is shown.
      if(www.downloadHandler.text != null)
      {
        if(TelravelManager.CurrentDebugMode)
        {
          JSONObject errorData;
          errorData = new JSONObject(GameData.UnEscape(www.downloadHandler.text),-2,false,false);
          if(!errorData.IsNull)
          {
            Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.ServerError, "ERROR CODE : " + www.responseCode.ToString(), www.error + "\n\n" + errorData["error"]["message"].str, GameData.UI_Label("home_button_common"));
          }
          else
          {
            Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.ServerError, "ERROR CODE : " +www.responseCode.ToString(), www.error, GameData.UI_Label("home_button_common"));
          }

        }else
        {
          Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.ServerError, "ERROR CODE : " +www.responseCode.ToString(), GameData.UI_Label("game_error_description"), GameData.UI_Label("home_button_common"));
        }

      }else
      {
        if(TelravelManager.CurrentDebugMode)
        {
            Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.ServerError, "ERROR CODE : " +www.responseCode.ToString(), www.error, GameData.UI_Label("home_button_common"));
        }else
        {
            Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.ServerError, "ERROR CODE : " +www.responseCode.ToString(), GameData.UI_Label("game_error_description"), GameData.UI_Label("home_button_common"));
        }
      }

    }
    else
    {
      //接続を終了
      if (_connecting)
        GameObject.Find("ConnectingCanvas").GetComponent<ConnectingCanvasCtr>().ActiveConect(false);

      //アプリバージョンメンテナンスチェック
      if (www.responseCode == 200)
      {
        JSONObject jsonObj = new JSONObject(www.downloadHandler.text);
        Debug.LogFormat("Server SUCCESS\nCall Back Type : {0}\nCall Back API : {1}\nCall Back Text\n{2}\n", _type, _api, www.downloadHandler.text);
        //メンテナンスでが返ってきた場合
        if (jsonObj.HasField("meta"))
        {
          string popupMessage, popupTitle;
          // A meta field in a 200 body marks maintenance. The popup text is chosen by system
          // language (Japanese, French, otherwise English), and the callback is not invoked.
          switch(Application.systemLanguage.ToString())
          {
            case "Japanese":
              popupTitle = "サーバーメンテナンス中です";
              popupMessage = "只今、サーバーメンテナンス中のためご利用頂くことができません。\nご迷惑おかけしますが、メンテンス終了までお待ちください。";
            break;
            case "French":
              popupTitle = "Maintenance en cours";
              popupMessage = "L'application est inaccessible pour cause de maintenance.\nNous sommes désolés, mais merci de patienter jusqu'à la fin de la maintenance.";
            break;
            default:
              popupTitle = "Ongoing maintenance";
              popupMessage = "Due to a maintenance, the app is not available at the moment.\nKindly wait until the maintenance is over. We are sorry for the inconvenience.";
            break;
          }
          Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.Maintenance, popupTitle, popupMessage, "OK");
        }
        //正常値が返ってきた場合
        else
        {
          //Callback
          if(jsonObj != null)
          {
            if(ApiCallback != null)
            {
                ApiCallback(_api, jsonObj);
            }
          }else
          {
            ApiCallback(_api, null);
          }
        }
      }
      else
      {
        // Reached for a non-error response whose code is not 200; the popup offers exit and
        // support buttons, and no callback is invoked.
        Debug.LogFormat("Server FAILURE\nResponse Code : {0}\nCall Back Type : {1}\nCall Back API : {2}\n", www.responseCode, _type, _api);
        Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.Error, GameData.UI_Label("connection_error"), GameData.UI_Label("game_error_description"), GameData.UI_Label("exit_button_common"), GameData.UI_Label("support_contact"));
      }
    }
    // Ends each handled response path, so the instance removes its own GameObject after its single
    // request.
    www.Dispose();
    UnityEngine.Object.Destroy(this.gameObject);
  }
  /// <summary>
  /// Fires only if not stopped within 20 seconds. It disposes the pending request and destroys this
  /// object, which also ends ServerRequest, then shows a connection error popup.
  /// </summary>
  IEnumerator ServerRequestTimeOut(UnityWebRequest www)
  {
    yield return new WaitForSeconds(TimeOut_Time);
    www.Dispose();
    UnityEngine.Object.Destroy(this.gameObject);
    Debug.LogFormat("Server TIME OUT\nCall Back Type : {0}\nCall Back API : {1}\n", _type, _api);
    Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.ServerError, GameData.UI_Label("connection_error"), GameData.UI_Label("connection_error"), GameData.UI_Label("home_button_common"));
  }
}
