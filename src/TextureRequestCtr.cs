/*
 * Downloads one image from a URL, re-encodes it and writes it under a per-type folder in
 * persistent storage, then hands the saved path to TextureDL_Callback. SetTextureRequest records
 * the request, optionally registers it with a shared download progress popup, and starts
 * GetTexture. That coroutine counts a finished download toward the popup, invokes the callback and
 * destroys this GameObject, so each instance serves one image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class TextureRequestCtr : MonoBehaviour {
    /// <summary>
    /// Gets the texture type and the full file path written, only after a 200 response; errors and
    /// other codes never invoke it.
    /// </summary>
    public Action<TextureType, string> TextureDL_Callback;
    DownLoadCtr Down_Load_Ctr;
    public enum TextureType { BackGround, Portrait, Album, Banner, Book, BookChoice, CharacterChoice }
    TextureType Type;

    string URL, NAME;
    bool Popup_flg;

    string BackGround_Path, Portrait_Path, Album_Path, Banner_Path, Book_Path, BookChoice_Path, CharacterChoice_Path;

    /// <summary>
    /// Folders are fixed per type under Application.persistentDataPath. File.WriteAllBytes does not
    /// create them, so they must exist before a download completes.
    /// </summary>
    void Awake()
    {
        BackGround_Path = Application.persistentDataPath + "/resource/texture/adventure/background/";
        Portrait_Path = Application.persistentDataPath + "/resource/texture/adventure/portrait/";
        Album_Path = Application.persistentDataPath + "/resource/texture/adventure/album/";
        Banner_Path = Application.persistentDataPath + "/resource/texture/home/banner/";
        Book_Path = Application.persistentDataPath + "/resource/texture/home/book/";
        BookChoice_Path = Application.persistentDataPath + "/resource/texture/bookchoice/";
        CharacterChoice_Path = Application.persistentDataPath + "/resource/texture/characterchoice/";
    }
    /// <summary>
    /// With Popup true, the DownLoad popup under SubCanvas is created only when absent, so
    /// concurrent requests share one popup. Its Max_Dl_Cnt grows by one per request to give the
    /// expected total.
    /// </summary>
    public void SetTextureRequest(TextureType type, string url, string texture_name, bool Popup = true)
    {
        Type = type;
        URL = url;
        NAME = texture_name;
        Popup_flg = Popup;
        if (Popup_flg)
        {
            if (!GameObject.Find("SubCanvas/DownLoad"))
            {
                Debug.Log("DL POPUP 作成");
                GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>().CallSubCanvasPrefab(SubCanvasCtr.SubPopup.DownLoad);
            }
            if (Down_Load_Ctr == null)
            {
                Down_Load_Ctr = GameObject.Find("DownLoad").GetComponent<DownLoadCtr>();
            }
            Down_Load_Ctr.Max_Dl_Cnt++;
        }
        StartCoroutine(GetTexture());
    }

    IEnumerator GetTexture()
    {
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(URL);        
        yield return www.SendWebRequest();

        // Failures show a server error popup and skip saving, the progress count and the callback.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.LogFormat("Server ERROR\nError Message : {0}\nResponse Code : {1}\nCall Back Type : {2}\nCall Back URL : {3}\n", www.error, www.responseCode, Type, URL);
            MessageCanvasCtr Message_Ctr = GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>();
            Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.ServerError, "ERROR CODE : " + www.responseCode.ToString(), www.error, GameData.UI_Label("home_button_common"));
        }
        else
        {
            // Non-error codes other than 200 save nothing and report nothing.
            if (www.responseCode  == 200)
            {
                Texture2D content = DownloadHandlerTexture.GetContent(www);
                byte[] byt = null;
                string Path = string.Empty;
                // BackGround and Album are saved as JPG and all other types as PNG. NAME is
                // appended unchanged to the folder, so Portrait with "a.png" writes
                // .../texture/adventure/portrait/a.png.
                switch (Type)
                {
                    case TextureType.BackGround:
                        Path = BackGround_Path + NAME;
                        byt = content.EncodeToJPG();
                        File.WriteAllBytes(Path, byt);
                        break;
                    case TextureType.Portrait:
                        Path = Portrait_Path + NAME;
                        byt = content.EncodeToPNG();
                        File.WriteAllBytes(Path, byt);
                        break;
                    case TextureType.Album:
                        Path = Album_Path + NAME;
                        byt = content.EncodeToJPG();
                        File.WriteAllBytes(Path, byt);
                        break;
                    case TextureType.Banner:
                        Path = Banner_Path + NAME;
                        byt = content.EncodeToPNG();
                        File.WriteAllBytes(Path, byt);
                        break;
                    case TextureType.Book:
                        Path = Book_Path + NAME;
                        byt = content.EncodeToPNG();
                        File.WriteAllBytes(Path, byt);
                        break;
                    case TextureType.BookChoice:
                        Path = BookChoice_Path + NAME;
                        byt = content.EncodeToPNG();
                        File.WriteAllBytes(Path, byt);
                        break;
                    case TextureType.CharacterChoice:
                        Path = CharacterChoice_Path + NAME;
                        byt = content.EncodeToPNG();
                        File.WriteAllBytes(Path, byt);
                        break;
                }
                // Only the file is kept; the downloaded texture itself is released.
                UnityEngine.Object.Destroy(content);
                // Now_DL_Cnt rises only for successful saves, giving the popup its progress
                // against Max_Dl_Cnt.
                if (Popup_flg && Down_Load_Ctr != null)
                {
                    Down_Load_Ctr.Now_DL_Cnt++;
                }
                if (TextureDL_Callback != null)
                {
                    TextureDL_Callback(Type, Path);
                }
            }
        }
        // Reached after the response is handled, success or failure, ending this single-use
        // object.
        www.Dispose();
        UnityEngine.Object.Destroy(this.gameObject);
    }

}
