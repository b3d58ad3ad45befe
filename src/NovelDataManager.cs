/*
 * Drives one chapter of a novel script, or an extra scenario branched from it, one line at a time.
 * Start works out the player's name, resets the extra scenario button when the chapter has
 * changed, posts the current progress, and then requests past choices and the script. The script
 * callback starts ScenarioAction, which shows the entry at the current line counter. Update turns
 * the public TextComplete signal into NextAction, and OnClickNextActionArea then either completes
 * the text or moves on: popups, fade-out, jumps, the next line, or leaving the page. Line
 * counters, mode flags and end flags are static, so they carry over when the novel page is
 * reopened.
 */
using System.Collections;
using UnityEngine;

public class NovelDataManager : MonoBehaviour
{
    // 必要
    public static bool Prologue;
    /// <summary>
    /// True while an extra scenario is shown. It makes every line lookup, request and progress post
    /// use ExScenario_ID, ExScenario_Line_Cnt and ExScenario_end_line instead of their chapter
    /// counterparts.
    /// </summary>
    public static bool ExScenario;
    public static bool AlbumExScenario;// true時、チャプター選択から回想モードを閲覧するシナリオ
    /// <summary>
    /// Chapter whose script and choices are requested in the normal mode. Start compares it with
    /// local_chapter_id.
    /// </summary>
    public static string Chapter_ID;
    public static string ExScenario_ID;
    // 必要
    public static int Line_Cnt;
    /// <summary>
    /// Index into the script's data array for the extra scenario. It is reset to 0 when the extra
    /// scenario ends, while Line_Cnt keeps the chapter position so the chapter can resume
    /// afterwards.
    /// </summary>
    public static int ExScenario_Line_Cnt;
    /// <summary>
    /// Index of the last entry of the loaded chapter script, that is Count minus one. With 30
    /// entries it is 29. It is used here only in log output.
    /// </summary>
    public static int end_line;
    public static int ExScenario_end_line;

    /// <summary>
    /// When true, ScenarioAction shows the extra scenario button at the start of each chapter line,
    /// and the normal advance hides it again before the next line.
    /// </summary>
    public static bool ExScenario_Btn;
    /// <summary>
    /// Chapter_ID as seen by the previous Start, used to notice that a different chapter has been
    /// opened.
    /// </summary>
    public static string local_chapter_id;

    /// <summary>
    /// Read and cleared by Update every frame. When it is set true, the next tap advances instead
    /// of only completing the text.
    /// </summary>
    public bool TextComplete;
    public string User_LastName;
    public string User_FirstName;

    // シーンコントロールスクリプト
    private FadeCanvasCtr Main_Fade_Ctr;
    private MainCanvasCtr Main_Canvas_Ctr;
    private SubCanvasCtr Sub_Canvas_Ctr;
    private NovelTextCtr Text_Ctr;
    private NovelCharacterCtr Character_Ctr;
    private NovelChoiceCtr Choice_Ctr;
    private NovelBgCtr Bg_Ctr;
    private NovelFadeCtr Fade_Ctr;
    private NovelEffectCtr Effect_Ctr;
    private NovelExScenarioCtr ExScenario_Ctr;

    // 現在のスクリプト
    private JSONObject Script_json;
    /// <summary>
    /// Entry of Script_json["data"] currently shown. OnClickNextActionArea reads its system and
    /// forms sections after ScenarioAction has filled them in.
    /// </summary>
    private JSONObject ViewScript;

    // スクリプトの各項目
    private JSONObject ViewScript_Scenes;
    private JSONObject ViewScript_Effects;
    private JSONObject ViewScript_Inventories;
    private JSONObject ViewScript_Forms;
    private JSONObject ViewScript_System;

    // フラグ
    private bool NextAction;
    /// <summary>
    /// This flag and the two below are set by ScenarioAction from the line's data and used by the
    /// next tap in OnClickNextActionArea, which clears each one before acting on it.
    /// </summary>
    private bool Fade_Out_Flg;
    private bool Name_Input_flg;
    private bool ExScenarioPopup_Flg;

    /// <summary>
    /// Static so that an end reached in the chapter survives the page reload into an extra scenario
    /// and back. If an extra scenario ends while this is still set, the chapter is finished as
    /// well.
    /// </summary>
    private static bool Scenario_End_flg;
    private static bool ExScenario_End_flg;

    // 表示用
    private string Name_str;
    private string Text_str;

    private void Awake()
    {
        // Destroys any objects named Download_BackGround and Download_Portrait before Start runs.
        if(GameObject.Find("Download_BackGround")){
            Destroy(GameObject.Find("Download_BackGround"));
        }
        if(GameObject.Find("Download_Portrait")){
            Destroy(GameObject.Find("Download_Portrait"));
        }
    }

    // 各スクリプトの初期化
    private void Start()
    {
        // The parent must carry a MainCanvasCtr, and objects named FadeCanvas and SubCanvas must
        // exist. The other controllers are looked up on this same object.
        Main_Canvas_Ctr = gameObject.transform.parent.GetComponent<MainCanvasCtr>();

        Main_Fade_Ctr = GameObject.Find("FadeCanvas").GetComponent<FadeCanvasCtr>();
        Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
        Text_Ctr = gameObject.GetComponent<NovelTextCtr>();
        Character_Ctr = gameObject.GetComponent<NovelCharacterCtr>();
        Choice_Ctr = gameObject.GetComponent<NovelChoiceCtr>();
        Bg_Ctr = gameObject.GetComponent<NovelBgCtr>();
        Fade_Ctr = gameObject.GetComponent<NovelFadeCtr>();
        Effect_Ctr = gameObject.GetComponent<NovelEffectCtr>();
        ExScenario_Ctr = gameObject.GetComponent<NovelExScenarioCtr>();

        // An empty name in the title's setting falls back to the title's default. Each part is
        // worked out separately, so a set last name can be paired with a default first name.
        if (GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["last_name"].str == string.Empty){
            User_LastName = GameData.Choice_Book_json["data"]["book"]["title"]["default_last_name"].str;
        }else{
            User_LastName = GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["last_name"].str;
        }

        if (GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["first_name"].str == string.Empty){
            User_FirstName = GameData.Choice_Book_json["data"]["book"]["title"]["default_first_name"].str;
        }else{
            User_FirstName = GameData.Choice_Book_json["data"]["book"]["title"]["setting"]["first_name"].str;
        }

        UnityEngine.Debug.LogFormat("{0} : {1}",Chapter_ID,local_chapter_id);
        // Opening a chapter other than the previous one hides the extra scenario button and sets
        // its counter to zero. Reopening the same chapter keeps both.
        if(Chapter_ID != local_chapter_id){
            UnityEngine.Debug.Log("チャプターが前回と違う");
            ExScenario_Btn = false;
            NovelExScenarioCtr.ExScenarioBtn_HP = 0;
            ExScenario_Ctr.NoActiveExScenarioBtn();
        }
        local_chapter_id = Chapter_ID;

        // In an extra scenario the button is always hidden, whatever the chapter.
        if(ExScenario){
            ExScenario_Btn = false;
            NovelExScenarioCtr.ExScenarioBtn_HP = 0;
            ExScenario_Ctr.NoActiveExScenarioBtn();
        }

        // Posts the current line with no callback, then asks for past choices and the script. Only
        // the script callback starts showing lines.
        PostScenarioProgress(false);
        GetUserChoice();
        GetScript();
    }

    private void Update()
    {
        // Turns a TextComplete signal into NextAction once, so that the following tap advances.
        if (TextComplete){
            TextComplete = false;
            NextAction = true;
        }
    }

    // シナリオの表示部分
    private IEnumerator ScenarioAction()
    {
        // Shown again at the start of each line, because the normal advance hides it.
        if(ExScenario_Btn){
            ExScenario_Ctr.ActiveExScenarioBtn();
        }

        // どのスクリプトかを指定
        if(!ExScenario){
            // The counter must be inside the data array. It was set by the last advance or a jump,
            // or carried over statically from the previous page.
            ViewScript = Script_json["data"][Line_Cnt];
        }else{
            ViewScript = Script_json["data"][ExScenario_Line_Cnt];
        }

        // 現在どのスクリプトが表示されているかを出力
        if(!ExScenario){
            Debug.LogFormat("{0}行目中{1}行目のシナリオJson\n{2}\n", end_line, Line_Cnt, ViewScript);
        }else{
            Debug.LogFormat("{0}行目中{1}行目のエクストラシナリオJson\n{2}\n", ExScenario_end_line, ExScenario_Line_Cnt, ViewScript);
        }

        // スクリプトの各項目を抜粋
        ViewScript_Scenes = ViewScript["scenes"];
        ViewScript_Effects = ViewScript["scenes"]["effects"];
        ViewScript_Inventories = ViewScript["inventories"];
        ViewScript_Forms = ViewScript["forms"];
        ViewScript_System = ViewScript["system"];

        // フラグなどの項目処理
        if(ViewScript_System["after_transition"].str == "fade_out"){
            Debug.Log("フェードアウトフラグを検知");
            Fade_Out_Flg = true;
        }

        // An end marker only sets a flag. The line is still shown, and the tap that reads the flag
        // decides where to go. Which flag is set depends on the mode.
        if(ViewScript_System.HasField("isEnd") && ViewScript_System["isEnd"].b){
            Debug.Log("isEndフラグが");
            if(ExScenario){
                Debug.Log("ExScenario = end");
                ExScenario_End_flg = true;
            }else{
                Debug.Log("scenario = end");
                Scenario_End_flg = true;
            }
        }

        // A line that offers an extra scenario turns off the debug auto mode and defers to a popup
        // on the next tap. While that popup is pending, the line's choices are not shown as normal
        // choices. Instead, the first one is later passed to the extra scenario controller.
        if(ViewScript_System.HasField("include_special_scenario") && ViewScript_System["include_special_scenario"].b){
            if(TelravelManager.CurrentDebugMode && GameObject.Find("Canvas/Menu")){
                GameObject.Find("Canvas/Menu").GetComponent<DebugMenuCtr>().DiscriArea_Scenario_Auto_Off();
            }
            Debug.Log("エクストラシナリオ検知");
            ExScenarioPopup_Flg = true;
        }

        // 背景やキャラの表示
        if(ViewScript_Scenes["background"] != null){
            // A missing background key goes to the else branch and clears the background instead
            // of keeping the last one.
            Bg_Ctr.SetBg(ViewScript_Scenes["background"].str);
        }else{
            Bg_Ctr.SetClearBg();
        }

        // Only the first inventory is read, and only its center position is handled. Any other
        // position leaves the current character as it is, while a missing inventory or a null
        // portrait clears it.
        if(ViewScript_Inventories[0] != null){
            switch(ViewScript_Inventories[0]["position"].str){
                case "center":
                if(!ViewScript_Inventories[0]["portrait"].IsNull){
                    Character_Ctr.SetCharacter(NovelCharacterCtr.CharacterPosition.center, ViewScript_Inventories[0]["portrait"].str,string.Empty,string.Empty);
                }else{
                    Character_Ctr.ClearCharacter();
                }
                break;
            }
        }else{
            Character_Ctr.ClearCharacter();
        }

        // カラーフィルターの有無
        if(!ViewScript_Effects["color_filter"].IsNull){
            // The alpha is a percentage and is cast to int for this check. For example, 50 gives
            // alpha 0.5, while 0 or any value under 1 turns the filter off. An unparsable colour
            // code leaves the filter as it was, and so does a null color_filter.
            if((int)ViewScript_Effects["color_filter"]["alpha_channel"].n != 0){
                Debug.Log("カラーフィルターだ！");
                Color tempColor = default;

                if(ColorUtility.TryParseHtmlString(ViewScript_Effects["color_filter"]["color_code"].str, out tempColor)){
                    tempColor.a = ViewScript_Effects["color_filter"]["alpha_channel"].n/100;
                    Effect_Ctr.NormalFilter(true, tempColor);
                }
            }else{
                Effect_Ctr.NormalFilter(false);
            }
        }

        // 色フィルター系の有無
        if(!ViewScript_Effects["color_effect"].IsNull){
            // Only sepia is handled. Any other value leaves the sepia state as it was, and only a
            // null effect turns it off.
            switch(ViewScript_Effects["color_effect"].str){
                case "sepia":
                Debug.Log("セピアモード");
                Effect_Ctr.Sepia(true);
                break;
            }
        }else{
            Effect_Ctr.Sepia(false);
        }


        // フェードイン開始(画面全体)
        Main_Fade_Ctr.StartFadeIn();

        // フェードインに関する処理
        if(ViewScript_System["before_transition"].str == "fade_in"){
            Debug.Log("フェードインを検知、実行開始");
            Fade_Ctr.StartFadeIn();
            // Waits one second so the fade-in plays before the remaining effects and the text are
            // applied.
            yield return new WaitForSeconds(1.0f);
        }

        // 回想モード
        if(ViewScript_Effects["flashback"].b){
            Debug.Log("回想モード");
            // The filter is set on or off on every line, so it lasts only while consecutive lines
            // keep the flag.
            Effect_Ctr.ReminiFilter(true);
        }else{
            Effect_Ctr.ReminiFilter(false);
        }

        // 地震効果
        if(!ViewScript_Effects["earthquick"].IsNull){
            Debug.Log("揺れろ大地！");
            // weak, medium and strong map to ShakeLevel S, M and L. Any other value shakes
            // nothing.
            switch (ViewScript_Effects["earthquick"].str)
            {
                case "weak":
                    Effect_Ctr.Shake(NovelEffectCtr.ShakeLevel.S);
                    break;

                case "medium":
                    Effect_Ctr.Shake(NovelEffectCtr.ShakeLevel.M);
                    break;
                    
                case "strong":
                    Effect_Ctr.Shake(NovelEffectCtr.ShakeLevel.L);
                    break;
            }
        }

        // フラッシュ効果(白く点滅)
        if((int)ViewScript_Effects["flash"].n != 0){
            Debug.Log("フラッシュ！");
            // The flash value is the blink count. The one-second wait that follows does not depend
            // on it, so the text can appear while a flash of several blinks is still running.
            Effect_Ctr.Flash((int)ViewScript_Effects["flash"].n);
            yield return new WaitForSeconds(1.0f);
        }

        // 名前の表示
        if(ViewScript["speaker_name"].str.Contains("%first_name%") && ViewScript["speaker_name"].str.Contains("%last_name%")){
            // Placeholders are replaced with the resolved name parts. With last name X,
            // "%last_name%-san" becomes "X-san". The branches give the same result as replacing
            // both placeholders in turn.
            Name_str = ViewScript["speaker_name"].str.Replace("%last_name%", User_LastName);
            Name_str = Name_str.Replace("%first_name%", User_FirstName);
        }else if(ViewScript["speaker_name"].str.Contains("%last_name%")){
            Name_str = ViewScript["speaker_name"].str.Replace("%last_name%", User_LastName);
        }else if(ViewScript["speaker_name"].str.Contains("%first_name%")){
            Name_str = ViewScript["speaker_name"].str.Replace("%first_name%", User_FirstName);
        }else{
            Name_str = ViewScript["speaker_name"].str;
        }

        // テキストの表示
        if(ViewScript["query"].str.Contains("%first_name%") && ViewScript["query"].str.Contains("%last_name%")){
            // The dialogue text gets the same name substitution as the speaker name.
            Text_str = ViewScript["query"].str.Replace("%last_name%", User_LastName);
            Text_str = Text_str.Replace("%first_name%", User_FirstName);
        }else if(ViewScript["query"].str.Contains("%last_name%")){
            Text_str = ViewScript["query"].str.Replace("%last_name%", User_LastName);
        }else if(ViewScript["query"].str.Contains("%first_name%")){
            Text_str = ViewScript["query"].str.Replace("%first_name%", User_FirstName);
        }else{
            Text_str = ViewScript["query"].str;
        }
        
        // Unescaping happens after substitution, so it also applies to the inserted name parts.
        string Unescape_Name_str = GameData.UnEscape(Name_str);
        string Unescape_Text_str = GameData.UnEscape(Text_str);

        Text_Ctr.SetText(Unescape_Name_str, Unescape_Text_str, ViewScript["show_balloon"].b);

        // 選択肢の表示
        if(!ViewScript_Forms.IsNull && !ExScenarioPopup_Flg){
            // Choices are shown only when forms is present and no extra scenario popup is pending.
            // The debug auto mode is switched off before they appear.
            if(ViewScript_Forms["choices"] != null){
                if(TelravelManager.CurrentDebugMode && GameObject.Find("Canvas/Menu")){
                    GameObject.Find("Canvas/Menu").GetComponent<DebugMenuCtr>().DiscriArea_Scenario_Auto_Off();
                }
                Debug.Log("選択肢表示");
                Choice_Ctr.SetChoice(ViewScript_Forms["choices"]);
            }
        }

        // 名前入力
        if(ViewScript["type"].str == "name_field"){
            // A name_field line only sets a flag. The name input popup then opens on the next tap
            // instead of advancing.
            if(TelravelManager.CurrentDebugMode && GameObject.Find("Canvas/Menu")){
                GameObject.Find("Canvas/Menu").GetComponent<DebugMenuCtr>().DiscriArea_Scenario_Auto_Off();
            }
            Debug.Log("名前入力画面検知");
            Name_Input_flg = true;
        }

        // 回想モード解放
        if(ViewScript_Scenes.HasField("album")){
            Debug.Log("アルバム検知");
            // Posts the album id as unlocked, with no callback, each time a line carrying it is
            // shown.
            PostAlbumOpen(ViewScript_Scenes["album"]["id"].str);
        }
    }

    // フェードアウトの完了判定
    private IEnumerator FadeOutFin()
    {
        // After one second the text is reset and the tap handler is called again. Fade_Out_Flg is
        // already cleared by then, so this continues with the jump or next-line branch without
        // another tap.
        yield return new WaitForSeconds(1f);
        Text_Ctr.ResetText();
        OnClickNextActionArea();
    }

    // シナリオのジャンプ地点処理
    public void ScenarioJump(string block_id)
    {
        // Finds the index of the block whose id matches by counting the entries before it, sets
        // the counter for the current mode, and starts ScenarioAction. With ids a, b and c and
        // block_id c, the count reaches 2. If no id matches, no counter changes, nothing starts,
        // and NextAction stays false.
        int jump_count = 0;
        NextAction = false;

        foreach (JSONObject block in Script_json["data"].list){
            if(block["id"].str == block_id){
                if(!ExScenario){
                    Line_Cnt = jump_count;
                }else{
                    ExScenario_Line_Cnt = jump_count;
                }
                StartCoroutine("ScenarioAction");
            }else{
                jump_count += 1;
            }
        }
    }

    // 次シナリオ移動
    public void OnClickNextActionArea()
    {
        // Without NextAction the tap only completes the current text. Otherwise one action runs
        // per tap, in this priority: name input popup, extra scenario popup, fade-out, jump, then
        // advancing or ending in the current mode.
        if (NextAction)
        {
            if (Name_Input_flg)
            {
                Debug.Log("名前入力Popup表示");
                Name_Input_flg = false;
                Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.NameInput);
            }
            else if (ExScenarioPopup_Flg)
            {
                Debug.Log("エクストラシナリオPopup表示");
                ExScenarioPopup_Flg = false;
                ExScenario_Ctr.SetExScenario(ViewScript_Forms["choices"][0]);
            }
            else if (Fade_Out_Flg)
            {
                Debug.Log("フェードアウト開始");
                Fade_Out_Flg = false;
                Fade_Ctr.StartFadeOut(false);
                StartCoroutine("FadeOutFin");
            }
            else if (ViewScript_System["jump_block_id"].str != string.Empty && !ViewScript_System["jump_block_id"].IsNull)
            {
                // A non-empty jump id replaces the plain advance by one line.
                Text_Ctr.ResetText();
                Debug.Log("ジャンプブロック : " + ViewScript_System["jump_block_id"].str);
                ScenarioJump(ViewScript_System["jump_block_id"].str);
            }
            else if (ExScenario)
            {
                // An extra scenario opened from the album returns to MyPage when it ends, while
                // one opened from a chapter returns to that chapter.
                if (!AlbumExScenario)
                {
                    if (!ExScenario_End_flg)
                    {
                        Text_Ctr.ResetText();
                        NextAction = false;
                        ExScenario_Line_Cnt++;
                        StartCoroutine("ScenarioAction");
                    }
                    else if (!Name_Input_flg)
                    {
                        // Ending the extra scenario clears its state. The chapter then either
                        // finishes, if its end flag was already set, or moves one line past
                        // Line_Cnt, which the extra scenario left unchanged, and reopens the novel
                        // page, whose Start loads the chapter again.
                        NovelExScenarioCtr.ExScenarioBtn_HP = 0;
                        ExScenario_Ctr.NoActiveExScenarioBtn();
                        ExScenario = false;
                        ExScenario_Line_Cnt = 0;
                        ExScenario_End_flg = false;

                        if (Scenario_End_flg)
                        {
                            Scenario_End_flg = false;
                            Debug.Log("Exシナリオ終了で通常チャプターも終了");
                            Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.FinishChapter);
                        }
                        else
                        {
                            Debug.Log("Exシナリオ終了で通常チャプターへ戻る");
                            Line_Cnt++;
                            Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.NovelPage, true, false, FadeCanvasCtr.Popup.None);
                        }
                    }
                }
                else
                {
                    if (!ExScenario_End_flg)
                    {
                        Text_Ctr.ResetText();
                        NextAction = false;
                        ExScenario_Line_Cnt++;
                        StartCoroutine("ScenarioAction");
                    }
                    else if (!Name_Input_flg)
                    {
                        NovelExScenarioCtr.ExScenarioBtn_HP = 0;
                        ExScenario_Ctr.NoActiveExScenarioBtn();
                        ExScenario = false;
                        AlbumExScenario = false;
                        ExScenario_Line_Cnt = 0;
                        ExScenario_End_flg = false;
                        // Reload is cleared before opening MyPage, as in the home button callback.
                        MyPageManager.Reload = false;
                        Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, true, false, FadeCanvasCtr.Popup.None);
                    }
                }
            }
            else
            {
                if (!Scenario_End_flg)
                {
                    // Hides the button before loading the next line. ScenarioAction shows it again
                    // if ExScenario_Btn is still set.
                    if(ExScenario_Btn){
                        ExScenario_Ctr.NoActiveExScenarioBtn();
                    }
                    Text_Ctr.ResetText();
                    NextAction = false;
                    Line_Cnt++;
                    StartCoroutine("ScenarioAction");
                }
                else if (!Name_Input_flg)
                {
                    // At the chapter end the button is hidden and its counter set to zero. A
                    // prologue leads to character choice, and any other chapter to the finish
                    // popup.
                    NovelExScenarioCtr.ExScenarioBtn_HP = 0;
                    ExScenario_Ctr.NoActiveExScenarioBtn();

                    Scenario_End_flg = false;

                    if (!Prologue){
                        Debug.Log("チャプター終了");
                        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.FinishChapter);
                    }else{
                        Debug.Log("キャラクター選択画面");
                        Sub_Canvas_Ctr.CallSubCanvasPrefab(SubCanvasCtr.SubPopup.CharacterChoice);
                    }
                }
            }
        }
        else
        {
            Text_Ctr.TextAllView();
        }
    }

    // ホームボタン処理
    public void OnClickHomeBtn(){
        // A chapter position of 0 is posted as 1. With the callback attached, a successful reply
        // switches to MyPage.
        if(Line_Cnt == 0){
            Line_Cnt = 1;
        }
        PostScenarioProgress(true);
    }

    // スクリプトを取得
    private void GetScript()
    {
        // Server_Ctrのオブジェクト生成
        GameObject Server_Obj = new GameObject("Script_API");
        // Each request gets its own new GameObject carrying a ServerRequestCtr. The callback
        // stores the script and starts ScenarioAction.
        ServerRequestCtr Server_Ctr = Server_Obj.AddComponent<ServerRequestCtr>();
        // コールバック作成
        Server_Ctr.ApiCallback += CallBackChaptersAPI;
        // Formデータ作成
        WWWForm form = new WWWForm();

        // When ExScenario is set, the extra scenario id replaces the chapter id in the path.
        if(!ExScenario){
            Server_Ctr.SetServerRequest(
                ServerRequestCtr.RequestType.Get,
                ServerRequestCtr.Api.chapters,
                form,
                GameData.Access_Token,
                "/" + Chapter_ID + "/script",
                false
            );
        }else{
            Server_Ctr.SetServerRequest(
                ServerRequestCtr.RequestType.Get,
                ServerRequestCtr.Api.chapters,
                form,
                GameData.Access_Token,
                "/" + ExScenario_ID + "/script",
                false
            );
        }
    }

    // 過去に選んだ選択肢IDを取得
    private void GetUserChoice(){
        // Server_Ctrのオブジェクト生成
        GameObject Server_Obj = new GameObject("User_Choices_API");
        // Requests the choices this user picked before in the chapter or extra scenario. The
        // callback stores their ids in GameData.User_choice_ID.
        ServerRequestCtr Server_Ctr = Server_Obj.AddComponent<ServerRequestCtr>();
        // コールバック作成
        Server_Ctr.ApiCallback += CallBackUserChoiceAPI;
        // Formデータ作成
        WWWForm form = new WWWForm();

        if(!ExScenario){
            Server_Ctr.SetServerRequest(
                ServerRequestCtr.RequestType.Get,
                ServerRequestCtr.Api.users_self_chapters,
                form,
                GameData.Access_Token,
                "/" + Chapter_ID + "/choices",
                false
            );
        }else{
            Server_Ctr.SetServerRequest(
                ServerRequestCtr.RequestType.Get,
                ServerRequestCtr.Api.users_self_chapters,
                form,
                GameData.Access_Token,
                "/" + ExScenario_ID + "/choices",
                false
            );
        }
    }

    // シナリオ読了度更新
    private void PostScenarioProgress(bool flg)
    {
        // Server_Ctrのオブジェクト生成
        GameObject Server_Obj = new GameObject("User_FinishChapter_API");
        ServerRequestCtr Server_Ctr = Server_Obj.AddComponent<ServerRequestCtr>();
        // Only the home button passes true, and then a reply switches to MyPage. finished is
        // always sent as false, and line_number is the counter for the current mode.
        if(flg){
            // コールバック作成
            Server_Ctr.ApiCallback += CallBackScenarioProgresAPI;
        }
        // Formデータ作成
        WWWForm form = new WWWForm();
        form.AddField("finished", "false");

        if(!ExScenario){
            form.AddField("line_number", Line_Cnt);
            Server_Ctr.SetServerRequest(
                ServerRequestCtr.RequestType.Post,
                ServerRequestCtr.Api.users_self_chapters,
                form,
                GameData.Access_Token,
                "/" + Chapter_ID,
                true
            );
        }else{
            form.AddField("line_number", ExScenario_Line_Cnt);
            Server_Ctr.SetServerRequest(
                ServerRequestCtr.RequestType.Post,
                ServerRequestCtr.Api.users_self_chapters,
                form,
                GameData.Access_Token,
                "/" + ExScenario_ID,
                true
            );
        }
    }

    // アプリケーション終了時のシナリオ読了度更新
    public void PostScenarioProgress_AppQuit(){
        // Server_Ctrのオブジェクト生成
        GameObject Server_Obj = new GameObject("User_FinishChapter_API");
        // Sends the same post as PostScenarioProgress(false): the current line, finished as false,
        // and no callback, so nothing here depends on the reply.
        ServerRequestCtr Server_Ctr = Server_Obj.AddComponent<ServerRequestCtr>();

        // Formデータ作成
        WWWForm form = new WWWForm();
        form.AddField("finished", "false");

        if(!ExScenario){
            form.AddField("line_number", Line_Cnt);
            Server_Ctr.SetServerRequest(
                ServerRequestCtr.RequestType.Post,
                ServerRequestCtr.Api.users_self_chapters,
                form,
                GameData.Access_Token,
                "/" + Chapter_ID,
                true
            );
        }else{
            form.AddField("line_number", ExScenario_Line_Cnt);
            Server_Ctr.SetServerRequest(
                ServerRequestCtr.RequestType.Post,
                ServerRequestCtr.Api.users_self_chapters,
                form,
                GameData.Access_Token,
                "/" + ExScenario_ID,
                true
            );
        }
    }

    // 回想モード解放情報を送る
    private void PostAlbumOpen(string id){
        // Posts an empty form to the albums endpoint with the id in the path, and attaches no
        // callback.
        GameObject Server_Obj = new GameObject("User_FinishChapter_API");
        ServerRequestCtr Server_Ctr = Server_Obj.AddComponent<ServerRequestCtr>();
        WWWForm form = new WWWForm();
            Server_Ctr.SetServerRequest(
                ServerRequestCtr.RequestType.Post,
                ServerRequestCtr.Api.users_self_albums,
                form,
                GameData.Access_Token,
                "/" + id,
                false
            );
    }

    // Scriptを取得した場合のコールバック
    private void CallBackChaptersAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        // A null reply leaves Script_json unset, and ScenarioAction never starts. The last index
        // is stored for the current mode; for example, 12 entries give 11.
        if (json != null)
        {
            Script_json = json;
            if(!ExScenario){
                end_line = Script_json["data"].Count - 1;
            }else{
                ExScenario_end_line = Script_json["data"].Count - 1;
            }
            StartCoroutine("ScenarioAction");
        }
    }

    // User_choiceを取得した場合のコールバック
    private void CallBackUserChoiceAPI(ServerRequestCtr.Api api, JSONObject json)
    {
        if (json != null)
        {
            // The list is replaced rather than appended to, so earlier ids are dropped. An empty
            // data array leaves it empty.
            GameData.User_choice_ID = new System.Collections.Generic.List<string>();

            if(json["data"].Count != 0){
                foreach (JSONObject UC_json in json["data"].list){
                    Debug.Log("過去に選んだ選択肢ID : " + UC_json["id"].str);
                    GameData.User_choice_ID.Add(UC_json["id"].str);
                }
            }else{
                Debug.Log("過去に選んだ選択肢IDはないよ");
            }
        }
    }

    // シナリオ読了度更新時のコールバック
    private void CallBackScenarioProgresAPI(ServerRequestCtr.Api api, JSONObject json){
        if (json != null)
        {
            // Only a non-null reply leaves the page, and MyPage is opened with Reload cleared.
            MyPageManager.Reload = false;
            Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, false, false, FadeCanvasCtr.Popup.None);
        }
    }
}
