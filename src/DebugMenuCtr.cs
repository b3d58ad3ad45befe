/*
 * Runs an in-game debug menu with a Data tab and a Scenario tab, each holding a DiscriArea whose
 * children are detail panels. Pressing a main item shows every panel whose name contains that
 * item's name and hides the rest. Footer buttons switch tabs and repoint DiscriAreaTrns, and
 * Initialized then hides all panels of the current tab. All actions share one MoreDetailObj dialog
 * and rewrite its Text, its Btn listener and its label. A coroutine advances the novel every 0.25
 * seconds until Line_Cnt reaches end_line, and a skip jumps to the line before end_line and
 * advances once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DebugMenuCtr : MonoBehaviour {
    #region Save Variable
    /// <summary>
    /// Redrawn only when the minute changes. Numbers are not zero-padded, so 9:05 shows as "9 : 5".
    /// </summary>
    public Text NowDataTimeText;             // 現在の時刻文字列
    /// <summary>
    /// Starts at -1, so the clock text is drawn on the first Update whatever the minute.
    /// </summary>
    private int Minute = -1;                 // 前回実行した時分
    /// <summary>
    /// Data tab root. It is shown on the first Initialized call and toggled against ScenarioObj by
    /// OnClickFooderBtn.
    /// </summary>
    public GameObject DataObj;               // データオブジェクト取得
    /// <summary>
    /// Scenario tab root. It is hidden on the first Initialized call and shown only through the
    /// "Scenario" footer button.
    /// </summary>
    public GameObject ScenarioObj;           // シナリオオブジェクト取得
    /// <summary>
    /// Parent whose direct children are the detail panels of the visible tab. Awake sets it to
    /// "Data/DiscriArea" under this object, and OnClickFooderBtn swaps it to the DiscriArea of the
    /// chosen tab.
    /// </summary>
    private Transform DiscriAreaTrns;        // 詳細表示オブジェクト配置情報取得先
    /// <summary>
    /// Stays false until the first Initialized call. Later calls, which come each time DebugModeCtr
    /// shows the menu and after each footer press, keep the current tab and dialog state and only
    /// hide the detail panels.
    /// </summary>
    private bool Once;                       // 初回の初期化
    /// <summary>
    /// Shared dialog with children "Text", "Btn" and "Btn/Text". Each action overwrites them, so
    /// what the button does depends on the last action that set a listener.
    /// </summary>
    public GameObject MoreDetailObj;         // 選択時に表示する内容
    #endregion Save Variable
    /// <summary>
    /// 生成時の処理
    /// </summary>
    private void Awake() {
        // 詳細情報オブジェクトの配置情報を保存
        DiscriAreaTrns = gameObject.transform.Find("Data/DiscriArea").transform;
        // 初期化
        Initialized();
    }
    /// <summary>
    /// The text is rebuilt only when the current minute differs from Minute. Because Minute starts
    /// at -1, the first frame always draws the clock.
    /// </summary>
    void Update() {
        // 時分が変わっていたら
        if (Minute != System.DateTime.Now.Minute) {
            // 保持している時分を更新
            Minute = System.DateTime.Now.Minute;
            // 日付と時刻の表示を更新
            NowDataTimeText.text = string.Format(
                "{0}年 {1}月 {2}日  {3} : {4}"
                , System.DateTime.Now.Year
                , System.DateTime.Now.Month
                , System.DateTime.Now.Day
                , System.DateTime.Now.Hour
                , System.DateTime.Now.Minute
                );
        }
    }

    #region Initialized
    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialized() {
        // 初回なら
        if (!Once) {
            // Set before the visibility changes, so the tab reset below runs at most once per
            // component.
            Once = true;
            // データ情報以外非表示
            DataObj.SetActive(true);
            // On the first call only the Data tab is visible, and the dialog starts hidden.
            ScenarioObj.SetActive(false);
            MoreDetailObj.SetActive(false);
        }
        // 追加情報の非表示設定
        foreach (Transform ActiveTrns in DiscriAreaTrns) {
            // Runs on every call, first or not, so reopening the menu or switching tabs always
            // starts with no detail panel shown.
            ActiveTrns.gameObject.SetActive(false);
        }
    }
    #endregion Initialized
    #region DiscriAreaObject
    /// <summary>
    /// 詳細なメインコンテンツを押した際の処理
    /// </summary>
    /// <param name="obj">押したメインコンテンツのオブジェクト情報</param>
    public void OnClickMainContent(GameObject obj) {
        // 追加情報の検索
        foreach (Transform DiscriTypeTrns in DiscriAreaTrns) {
            // 押したコンテンツに紐づく詳細のオブジェクト情報なら
            if (DiscriTypeTrns.gameObject.name.Contains(obj.name)) {
                // アクティブ
                DiscriTypeTrns.gameObject.SetActive(true);
            }
            // そうでなければ
            else {
                // アクティブ解除
                DiscriTypeTrns.gameObject.SetActive(false);
            }
        }
    }

    #region ページ毎の処理
    // データタブの処理
    /// <summary>
    /// ローカルデータの削除
    /// </summary>
    public void DiscriArea_PlayerPrefsDeleteBtn() {
        // ローカルデータの削除
        PlayerPrefs.DeleteAll();
        // 項目の説明変更
        MoreDetailObj.transform.Find("Text").GetComponent<Text>().text = "ローカルデータを削除しました。\nアプリを再起動して下さい。";
        // リスナーのクリア
        MoreDetailObj.transform.Find("Btn").GetComponent<Button>().onClick.RemoveAllListeners();
        // The old listeners are removed first, so an earlier restart action cannot fire together
        // with quitting. After the wipe, only quitting the app is left to do.
        MoreDetailObj.transform.Find("Btn").GetComponent<Button>().onClick.AddListener(() => MoreDetail_AppCloseBtn());
        // ボタンの文字変更
        MoreDetailObj.transform.Find("Btn/Text").GetComponent<Text>().text = "アプリを閉じる";
        // 情報表示
        MoreDetailObj.SetActive(true);
    }

    /// <summary>
    /// ローカルデータの取得
    /// </summary>
    public void DiscriArea_PlayerPrefsCheckBtn() {
        // The enum value's name is printed as the first line, for example "環境 : DEV_SERVER".
        string Str = "環境 : " + TelravelManager.CurrentServer + "\n";
        // Only the two server values add token and user ID lines. Any other value skips straight
        // to the shared keys below.
        switch(TelravelManager.CurrentServer) {
            case TelravelManager.eServer.DEV_SERVER: {
                    // Development credentials are stored under keys with the "Dev_" prefix. A key
                    // that is missing reads as an empty string, so the line ends after the colon.
                    Str += "アクセストークン : " + PlayerPrefs.GetString("Dev_Access_Token") + "\n";       // アクセストークン
                    Str += "ユーザーID : " + PlayerPrefs.GetString("Dev_User_ID") + "\n";             // ユーザーID
                }
                break;
            case TelravelManager.eServer.RELEASE_SERVER:
                {
                    // Release credentials use the "Release_" prefix, so both sets can sit in
                    // PlayerPrefs at the same time.
                    Str += "アクセストークン : " + PlayerPrefs.GetString("Release_Access_Token") + "\n";       // アクセストークン
                    Str += "ユーザーID : " + PlayerPrefs.GetString("Release_User_ID") + "\n";             // ユーザーID
                }
                break;
        }
        
        // These keys are read the same way whichever server is selected.
        Str += "端末OS : " + PlayerPrefs.GetString("User_OS_Data") + "\n";            // 端末OS
        Str += "年齢確認済みか : " + PlayerPrefs.GetString("Age_Check") + "\n";           // 年齢確認
        Str += "ミュート : " + PlayerPrefs.GetString("Sound_Mute") + "\n";            // ミュート
        Str += "バイブレーション : " + PlayerPrefs.GetString("Vibration") + "\n";          // バイブレーション
        Str += "選択言語 : " + PlayerPrefs.GetString("User_Lang") + "\n";             // 選択言語

        // 項目の説明変更
        MoreDetailObj.transform.Find("Text").GetComponent<Text>().text = Str;
        // 情報表示
        MoreDetailObj.SetActive(true);
    }

    /// <summary>
    /// 開発用の環境に設定する
    /// </summary>
    public void DiscriArea_ServerSelectDev()
    {
        // The static server choice is changed before GameData.LoadPrefs is called.
        TelravelManager.CurrentServer = TelravelManager.eServer.DEV_SERVER;

        // After loading, the dialog offers a restart that runs DiscriArea_GameReset.
        GameData.LoadPrefs();

        // 項目の説明変更
        MoreDetailObj.transform.Find("Text").GetComponent<Text>().text = "通信先を開発環境へ変更した事によるリセットを行います。";
        // リスナーのクリア
        MoreDetailObj.transform.Find("Btn").GetComponent<Button>().onClick.RemoveAllListeners();
        // Replaces whatever earlier listener the dialog button had, so only Reset_Btn runs.
        MoreDetailObj.transform.Find("Btn").GetComponent<Button>().onClick.AddListener(() => Reset_Btn());
        // ボタンの文字変更
        MoreDetailObj.transform.Find("Btn/Text").GetComponent<Text>().text = "再起動";
        // 情報表示
        MoreDetailObj.SetActive(true);
    }

    /// <summary>
    /// リリース用の環境に設定する
    /// </summary>
    public void DiscriArea_ServerSelectRelease()
    {
        // Mirror of the development switch, setting RELEASE_SERVER instead.
        TelravelManager.CurrentServer = TelravelManager.eServer.RELEASE_SERVER;

        // As in the development case, LoadPrefs runs after the server is set.
        GameData.LoadPrefs();

        // 項目の説明変更
        MoreDetailObj.transform.Find("Text").GetComponent<Text>().text = "通信先をリリース環境へ変更した事によるリセットを行います。";
        // リスナーのクリア
        MoreDetailObj.transform.Find("Btn").GetComponent<Button>().onClick.RemoveAllListeners();
        // The restart again goes through Reset_Btn to DiscriArea_GameReset.
        MoreDetailObj.transform.Find("Btn").GetComponent<Button>().onClick.AddListener(() => Reset_Btn());
        // ボタンの文字変更
        MoreDetailObj.transform.Find("Btn/Text").GetComponent<Text>().text = "再起動";
        // 情報表示
        MoreDetailObj.SetActive(true);
    }


    // デバッグタブの処理

    /// <summary>
    /// ゲーム内容をリセットする
    /// </summary>
    public void DiscriArea_GameReset() {
        // デバッグメニュー非表示
        transform.parent.GetComponent<DebugModeCtr>().OnClickDebugMenuBtn();
        // デバッグシーンの取得
        Scene Sce = SceneManager.GetSceneByName("Debug");
        // シーンを起動中デバッグ画面に変更
        SceneManager.SetActiveScene(Sce);
        // シーン破棄
        SceneManager.UnloadSceneAsync("GameDataManager");       // ゲームデータ
        // The unloads are started but not awaited, and the GameDataManager load below starts at
        // once. The Debug scene was made active first because it is not unloaded here.
        SceneManager.UnloadSceneAsync("ViewScene");             // ビュー
        // ゲームデータシーンの読み込み
        SceneManager.LoadSceneAsync("GameDataManager");
    }

    /// <summary>
    /// ゲーム終了
    /// </summary>
    public void DiscriArea_GameQuit() {
        // ゲーム停止
        Application.Quit();
    }

    // シナリオタブの処理
    /// <summary>
    /// ノベルを自動で進める
    /// </summary>
    public void DiscriArea_Scenario_Auto_On() {
        // ノベルパージのオブジェクトがあったら
        if (GameObject.Find("MainCanvas/NovelPage")) {
            // ノベルコントローラーを取得
            NovelDataManager Ctr = GameObject.Find("MainCanvas/NovelPage").GetComponent<NovelDataManager>();
            // コルーチンを開始
            StartCoroutine("AutoText", Ctr);
        }
    }

    /// <summary>
    /// ノベルの自動進行を止める
    /// </summary>
    public void DiscriArea_Scenario_Auto_Off() {
        // コルーチンを停止
        StopCoroutine("AutoText");
    }

    /// <summary>
    /// 自動ノベルが進む処理
    /// </summary>
    /// <param name="NovelCtr">ノベルのコントローラー</param>
    private IEnumerator AutoText(NovelDataManager NovelCtr) {
        // 行数が終点行数になるまで
        while (NovelDataManager.Line_Cnt < NovelDataManager.end_line) {
            // テキスト設定完了
            NovelCtr.TextComplete = true;
            // ノベルを進める
            NovelCtr.OnClickNextActionArea();
            // 0.25秒停止
            yield return new WaitForSeconds(0.25f);
        }
        // Reached once NovelDataManager.Line_Cnt is no longer below end_line. Each earlier pass
        // set TextComplete before advancing, so every step goes to the next line. The coroutine
        // was started by name, so DiscriArea_Scenario_Auto_Off can stop it with
        // StopCoroutine("AutoText").
        yield break;
    }

    /// <summary>
    /// ノベルを最後まで飛ばす
    /// </summary>
    public void DiscriArea_Scenario_Skip_Last() {
        // ノベルパージのオブジェクトがあったら
        if (GameObject.Find("MainCanvas/NovelPage")) {
            // 終点行の手前に設定
            NovelDataManager.Line_Cnt = NovelDataManager.end_line - 1;
            // ノベルコントローラーを取得
            NovelDataManager Ctr = GameObject.Find("MainCanvas/NovelPage").GetComponent<NovelDataManager>();
            // ノベルを進める
            Ctr.OnClickNextActionArea();
        }
    }
    #endregion ページ毎の処理
    #endregion DiscriAreaObject
    #region DetailAreaObject
    /// <summary>
    /// 詳細情報エリアを閉じる
    /// </summary>
    public void MoreDetail_CloseBtn() {
        // 詳細情報を非表示
        MoreDetailObj.SetActive(false);
    }

    /// <summary>
    /// アプリを閉じる
    /// </summary>
    public void MoreDetail_AppCloseBtn() {
        // ゲームを閉じる
        Application.Quit();
    }

    /// <summary>
    /// 初めから処理を行う
    /// </summary>
    public void Reset_Btn() {
        // ゲームのデータを破棄
        DiscriArea_GameReset();
    }
    #endregion DetailAreaObject

    /// <summary>
    /// Picks the tab from the pressed button's name. Names other than "Data" and "Scenario" change
    /// nothing, but Initialized still runs and hides the current panels.
    /// </summary>
    public void OnClickFooderBtn(GameObject Obj) {
        // 押下した対象のオブジェクトを表示する
        switch (Obj.name) {
            // Shows the Data tab and points DiscriAreaTrns at its DiscriArea, so
            // OnClickMainContent and Initialized work on that tab's panels.
            case "Data": {
                    // The two tabs are always set opposite to each other.
                    DataObj.SetActive(true);        // データエリアを表示
                    ScenarioObj.SetActive(false);   // シナリオエリアを非表示
                    // 追加情報の配置のトランスフォームを更新
                    DiscriAreaTrns = DataObj.transform.Find("DiscriArea").transform;
                }
                // Initialized runs after the switch, so the newly chosen DiscriArea has all of its
                // panels hidden.
                break;

            // Same as the Data case, but for the Scenario tab's DiscriArea.
            case "Scenario": {
                    // Hiding the Data tab does not close MoreDetailObj, so an open dialog stays
                    // visible.
                    DataObj.SetActive(false);       // データエリアを非表示
                    ScenarioObj.SetActive(true);    // シナリオエリアを表示
                    // 追加情報の配置のトランスフォームを更新
                    DiscriAreaTrns = ScenarioObj.transform.Find("DiscriArea").transform;
                }
                // The switch ends here, and the panels of the new tab are reset below.
                break;
        }

        // 選択対象を初期化
        Initialized();
    }
}
