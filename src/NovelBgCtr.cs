/*
 * Loads a background picture for the novel view from files under the app's persistent data folder
 * into a RawImage, or clears that image to black. SetBg goes through TextureLoad, which reads the
 * whole file into a new texture and destroys the texture it made on the previous call, so this
 * component keeps one background texture alive at a time. If the file is missing, TextureLoad
 * returns the blank texture named "Missing" and, in debug mode, shows a popup. Awake must run
 * before SetBg, since it sets the folder path and the shared message canvas.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 背景画様等のクエリテーブルをみる場合の確認の仕方
/// </summary>
/// <query>
/// SELECT DISTINCT background_id FROM m_scenarios   WHERE chapter = 1000
/// select　id,title　from m_scenarios　WHERE chapter = 1000AND background_id = 2;
/// </query>

public class NovelBgCtr : MonoBehaviour
{
    public RawImage BgImg;                                      //背景画像
    private const int Width = 750;                              //背景画幅
    private const int Height = 1334;                            //背景画高さ
    private string FilePath;                                    //背景画パス
    private string ImagePath;
    /// <summary>
    /// Static, so every instance shares the one message canvas, which is looked up by the object
    /// name "MessageCanvas".
    /// </summary>
    private static MessageCanvasCtr Message;                    //メッセージキャンバス
    private Texture2D After_texture;                            //差し替える背景画

    private void Awake()
    {
        FilePath = Application.persistentDataPath + "/resource/texture/adventure/background/";
        // Only the first Awake that finds the field empty does the scene search.
        if (Message == null) Message = GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>();
    }

    public void SetBg(string name)
    {
        BgImg.texture = TextureLoad(name);
        BgImg.color = new Color(255, 255, 255);
    }

    public void SetClearBg()
    {
        BgImg.texture = null;
        BgImg.color = new Color(0, 0, 0);
    }

    /// <summary>
    /// フォルダから背景画取得
    /// </summary>
    /// <param name="Image_name"></param>
    /// <returns></returns>
    private Texture2D TextureLoad(string Image_name)
    {
        // The last texture made here is destroyed, whether its file loaded or was missing.
        if (After_texture != null)
        {
            Destroy(After_texture);
        }

        //パス作成
        ImagePath = FilePath + Image_name;
        // The 750×1334 size applies only while nothing is loaded; LoadImage resizes the texture to
        // the decoded picture.
        Texture2D texture = new Texture2D(Width, Height);
        After_texture = texture;
        //ファイル読み込み
        if (File.Exists(ImagePath))
        {
            FileStream fs = new FileStream(ImagePath, FileMode.Open, FileAccess.Read);
            BinaryReader bin = new BinaryReader(fs);
            // The whole file is read in one call, and its length is cast to int.
            byte[] NameByteImg = bin.ReadBytes((int)bin.BaseStream.Length);
            bin.Close();
            fs.Dispose();
            fs = null;
            if (NameByteImg != null)
            {
                //テクスチャ作成
                texture.LoadImage(NameByteImg);
                texture.name = Image_name;
            }
        }
        else
        {
            if (TelravelManager.CurrentDebugMode)
            { 
                Message.ActivePopup(
                    MessageCanvasCtr.MessageType.TextureLoad_Missing,
                    "背景画像読み込みミス", "背景画像が見つかりませんでした\n管理画面に登録してますでしょうか？\n画像名 :" + Image_name,
                    "閉じる", string.Empty
                    );
            }
            // A missing file still returns the texture, with its default content, so the RawImage
            // never gets null from SetBg.
            texture.name = "Missing";
        }
        return texture;
    }
}
