/*
 * Shows up to three character portraits on three fixed slots: index 0 is the center, 1 the left
 * and 2 the right. SetCharacter picks which slots are shown from the layout value and fills each
 * shown slot through TextureLoad. TextureLoad reads the named image file from a folder under the
 * persistent data path into a new texture. Each slot keeps its own texture in After_texture, and
 * the previous one is destroyed before a new one is loaded. Awake must run first, because it sets
 * the folder path and looks up the shared message canvas used for the debug popup.
 */
using UnityEngine;
using UnityEngine.UI;


public class NovelCharacterCtr : MonoBehaviour {

    /// <summary>
    /// Each value names which of the three slots SetCharacter shows; slots not named are hidden and
    /// have their texture cleared.
    /// </summary>
    public enum CharacterPosition
    {
        center,
        left_center,
        right_center,
        left_right,
        all
    }

    //初期化処理のみで参照を取ってしまう
    static MessageCanvasCtr Message;

    /// <summary>
    /// Ends in a slash so that TextureLoad can append the image name directly; names must therefore
    /// include any file extension.
    /// </summary>
    private string FilePath;
    private string ImagePath;
    /// <summary>
    /// Holds one texture per slot index, owned by this component until TextureLoad destroys it on
    /// the next load of the same slot.
    /// </summary>
    private Texture2D[] After_texture = new Texture2D[3];

    /// <summary>
    /// Expected to hold three objects, each with a RawImage, in the order center, left, right.
    /// </summary>
    public GameObject[] CharacterObj = new GameObject[3];


    private void Awake()
    {
        FilePath = Application.persistentDataPath + "/resource/texture/adventure/portrait/";

        // The field is static and shared by every instance, so only the first Awake does the
        // lookup; it needs an object named MessageCanvas in the scene.
        if (Message == null)
        {
            Message = GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr> ();
        }
    }


    /// <summary>
    /// CharacterPositon/名称を元に立ち絵を表示する
    /// </summary>
	public void SetCharacter(CharacterPosition positon,string CenterName = "", string LeftName = "", string RightName = "")
    {
        //設定に合わせて表示
        switch (positon)
        {
            // Only activates the three objects; it loads nothing and keeps whatever textures are
            // currently assigned, including null ones left by ClearCharacter.
            case CharacterPosition.all:

                foreach (var item in CharacterObj)
                {
                    item.SetActive(true);
                }
                break;


            case CharacterPosition.center:

                // Name arguments the chosen layout does not use are ignored; center reads only
                // CenterName.
                CharacterObj[0].GetComponent<RawImage>().texture = TextureLoad(CenterName, 0);
                CharacterObj[0].SetActive(true);

                // Clearing the RawImage does not destroy the slot's tracked texture; that happens
                // on the slot's next TextureLoad.
                CharacterObj[1].GetComponent<RawImage>().texture = null;
                CharacterObj[1].SetActive(false);

                CharacterObj[2].GetComponent<RawImage>().texture = null;
                CharacterObj[2].SetActive(false);
                break;


            case CharacterPosition.left_center:

                CharacterObj[0].GetComponent<RawImage>().texture = TextureLoad(CenterName, 0);
                CharacterObj[0].SetActive(true);

                CharacterObj[1].GetComponent<RawImage>().texture = TextureLoad(LeftName, 1);
                CharacterObj[1].SetActive(true);

                CharacterObj[2].GetComponent<RawImage>().texture = null;
                CharacterObj[2].SetActive(false);
                break;


            case CharacterPosition.left_right:

                CharacterObj[0].GetComponent<RawImage>().texture = null;
                CharacterObj[0].SetActive(false);

                CharacterObj[1].GetComponent<RawImage>().texture = TextureLoad(LeftName, 1);
                CharacterObj[1].SetActive(true);

                CharacterObj[2].GetComponent<RawImage>().texture = TextureLoad(RightName, 2);
                CharacterObj[2].SetActive(true);
                    break;


            case CharacterPosition.right_center:

                CharacterObj[0].GetComponent<RawImage>().texture = TextureLoad(CenterName, 0);
                CharacterObj[0].SetActive(true);

                CharacterObj[1].GetComponent<RawImage>().texture = null;
                CharacterObj[1].SetActive(false);

                CharacterObj[2].GetComponent<RawImage>().texture = TextureLoad(RightName, 2);
                CharacterObj[2].SetActive(true);
                break;
        }
    }


    /// <summary>
    /// 全画像非表示にする
    /// </summary>
    public void ClearCharacter()
    {
        // Leaves the After_texture entries alive; each is destroyed on the next load of its slot.
        CharacterObj[0].GetComponent<RawImage>().texture = null;
        CharacterObj[0].SetActive(false);

        CharacterObj[1].GetComponent<RawImage>().texture = null;
        CharacterObj[1].SetActive(false);

        CharacterObj[2].GetComponent<RawImage>().texture = null;
        CharacterObj[2].SetActive(false);
    }

    /// <summary>
    /// 指定画像をTexture2Dに変更して返す
    /// </summary>
    private Texture2D TextureLoad(string Image_name, int slot)
    {
        //textureがセットされていたら一旦破棄
        if (After_texture[slot] != null)
        {
            // Each slot tracks its own texture, so the two-portrait cases keep both.
            Destroy(After_texture[slot]);
        }

        //保存パスを決める
        ImagePath = FilePath + Image_name;

        // Created at 750x1334, but LoadImage replaces the size with the decoded image's own
        // dimensions. When the file is missing, this blank texture is returned named "Missing"; it
        // is tracked all the same.
        Texture2D texture = new Texture2D(750, 1334);
        // Recorded before the file check, so a blank "Missing" texture is also destroyed on the
        // slot's next load.
        After_texture[slot] = texture;
        
            //画像が取得できたら
            if (System.IO.File.Exists(ImagePath))
            {
                // Reads the whole file into memory at once before decoding.
                var fs = new System.IO.FileStream(ImagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                var source = new System.IO.BinaryReader(fs);
                var file = source.ReadBytes((int)source.BaseStream.Length);
                source.Close();
                fs.Dispose();
                fs = null;

                if (file != null)
                {
                    //Textureに代入し名前を変更
                    texture.LoadImage(file);
                    // The file name becomes the texture name, as opposed to "Missing" when no file
                    // exists.
                    texture.name = Image_name;
                }
            }


            else
            {
                // The popup appears only in debug mode; otherwise a missing image shows only as
                // the blank "Missing" texture.
                if(TelravelManager.CurrentDebugMode)
                {
                    Message.ActivePopup(MessageCanvasCtr.MessageType.TextureLoad_Missing, "立ち絵画像読み込みミス", "立ち絵画像が見つかりませんでした\n管理画面に登録してますでしょうか？\n画像名 :" + Image_name, "閉じる", string.Empty);
                }

                //名前をMissingで返す
                texture.name = "Missing";

            }



        // The caller assigns this to the slot's RawImage.
        return texture;
    }


}
