using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Types dialogue out one character at a time, switches the window style, and toggles the next-line
/// marker.
/// </summary>
public class NovelTextCtr : MonoBehaviour
{

    #region Variable Settings

    //----- Variable Settings -----
    public Text Selif_text;
    public Text Name_text;
    public GameObject Name_Window_Obj;
    GameObject Next_MarkObj;
    public Image Text_Window_Img;
    public Sprite Serif_Window_Spr;
    public Sprite Text_Window_Spr;

    /// <summary>
    /// This is static, so the most recently started instance's manager is shared by every instance.
    /// </summary>
    static NovelDataManager NovelDataMng;

    // 一文字表示にかかる時間を設定
    [SerializeField, Range(0.0001f, 0.1f)]
    float intervalForCharacterDisplay = 0.03f;

    // 表示時間
    float time_until_display = 0;

    // アニメーション開始からの時間
    float time_elapsed = 1.0f;

    // 現在の文章を入れる
    string current_text = string.Empty;

    // 最後に書いた文字数
    int last_update_character = 0;

    // 現在行数
    int current_line = 0;

    #endregion

    #region Unity_Method
    // Use this for initialization
    void Start()
    {
        NovelDataMng = gameObject.GetComponent<NovelDataManager>();
        Next_MarkObj = gameObject.transform.Find("TextBox/SelifTextBox/Image/Text/NextMark").gameObject;

        // 繰り返し処理（UIMove呼び出し）
        OnTouchAnimation();
    }

    // Update is called once per frame
    void Update()
    {
        // 経過時間が表示時間以下か
        // 現在の文字列が全表示された文字数より多くなるとMathf.lerpによって0に戻され、文字数引くと1になってまた始まるので、ここをClanpで防止
        int displayCharacterCount = time_until_display > 0 ? (int)(Mathf.Clamp01((Time.time - time_elapsed) / time_until_display) * current_text.Length) : current_text.Length;
        // The text is touched only when the visible count changes. SetText starts the count at -1,
        // which forces the line's first frame to draw; before any line, nothing counts as complete.
        if (displayCharacterCount != last_update_character)
        {
            // With zero display time (an empty line, or TextAllView) the full text shows at once,
            // without dividing by zero.
            Selif_text.text = current_text.Substring(0, displayCharacterCount);
            last_update_character = displayCharacterCount;

            // 全部表示した時
            if (current_text.Length == last_update_character)
            {
                NovelDataMng.TextComplete = true;
                Next_MarkObj.SetActive(true);
            }
        }
    }

    #endregion

    #region SetMethos

    /// <summary>
    /// テキスト全表示
    /// </summary>
    public void TextAllView()
    {
        // A zero duration makes the next Update show the whole line.
        time_until_display = 0;
    }

    /// <summary>
    /// テキスト更新
    /// </summary>
    public void SetText(string load_name, string load_selif, bool serif)
    {
        if(serif)
        {
            Text_Window_Img.sprite = Serif_Window_Spr;
        }
        else
        {
            Text_Window_Img.sprite = Text_Window_Spr;
        }
        
        // An empty name hides the name window. The name text is still assigned.
        if(load_name == string.Empty)
        {
            Name_Window_Obj.SetActive(false);
        }
        else
        {
            Name_Window_Obj.SetActive(true);
        }
        Name_text.text = load_name;
        current_text = load_selif;

        // 表示時間
        time_until_display = current_text.Length * intervalForCharacterDisplay;

        // アニメーションの開始時間を取得
        time_elapsed = Time.time;

        // 現在行
        current_line++;

        // 文字数リセット
        last_update_character = -1;

        // 次の選択肢へマーク
        Next_MarkObj.SetActive(false);
    }

    /// <summary>
    /// テキスト全消去
    /// </summary>
    public void ResetText()
    {
        Name_text.text = string.Empty;
        Selif_text.text = string.Empty;

        Next_MarkObj.SetActive(false);
    }

    #endregion

    #region UIAnim
    /// <summary>
    /// 選択アイコンのぴよぴよ動くアニメーション
    /// </summary>
    void OnTouchAnimation()
    {
        // MoveBy with a ping-pong loop keeps the marker bobbing by 0.1 units, without end.
        iTween.MoveBy(Next_MarkObj, iTween.Hash("y", 0.1f, "time", 0.5f, "easeType", iTween.EaseType.easeInOutBack
                                                                , "loopType", iTween.LoopType.pingPong));
    }
    #endregion

}
