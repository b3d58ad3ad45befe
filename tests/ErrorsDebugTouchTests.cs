using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Errors, pause and quit, the debug menu and the touch effects, and the error branches they rest on.</summary>
public class ErrorsDebugTouchTests : AppTest
{
    const string Content = "MainCanvas/MyPage/Main/MainScrollView/MainContent";
    const string Window = "MessageCanvas/Popup/Window";
    const string Line = "MainCanvas/NovelPage/TextBox/SelifTextBox/Image/Text";
    const string Menu = "Canvas/Menu";

    /// <summary>The server forgets the user, the logo reloads the home page and its requests fail with 401.</summary>
    User FailHomeRequests()
    {
        var user = Player;
        // The server answers on its own thread, so its user table is changed only under its lock.
        // Without the token, every home request is refused with 401.
        lock (Server) Server.Users.Remove(user.Token);
        Host.Tap("MainCanvas/MyPage/Header/LogoBtn");
        UntilShown("MessageCanvas/Popup");
        return user;
    }

    /// <summary>Home button of the popup: the home page is built again and the popup is gone.</summary>
    static void PopupGoesHome()
    {
        var page = Find("MainCanvas/MyPage");
        Host.Tap(Window + "/Btns/Btn");
        // A destroyed Unity object tests as false, so `!page` holds only once the old home page is
        // gone. The version text shows that the new page is built.
        Until(() => !page && Find(Content + "/AppVerText") != null && Find("MessageCanvas/Popup") == null, 20);
    }

    /// <summary>From home: the book's page, then the chapter's start, until its first line is typed out.</summary>
    static void Read(string row, string book, string chapter, string firstLine)
    {
        Host.Tap($"{Content}/{row}/BookContent/{book}");
        var start = $"SubCanvas/BookChoice/BookChoicePopups/ChapterView/Content/{chapter}/Content/StartBtn";
        UntilShown(start);
        Host.Tap(start);
        Until(() => Find(Line)?.GetComponent<Text>().text == firstLine, 20);
        Host.RunFor(0.3);
    }

    static void OpenDebug(string tab, string item)
    {
        Host.Tap("Canvas/DebugBtn");
        Host.Tap($"{Menu}/Footer/{tab}");
        Host.Tap($"{Menu}/{tab}/MainContent/{item}");
    }

    [Fact]
    public void ServerErrorPopupSaysSomethingWentWrongAndGoesHome()
    {
        BootHome();
        var user = FailHomeRequests();
        Assert.Equal("ERROR CODE : 401", TextOf(Window + "/TitleText"));
        Assert.Equal("Something went wrong. Please try again later.", TextOf(Window + "/DescriText"));
        Assert.Equal("Home", TextOf(Window + "/Btns/Btn/Text"));
        // The user goes back on the server before Home is tapped, so the reload succeeds instead
        // of raising the popup again.
        lock (Server) Server.Users[user.Token] = user;
        PopupGoesHome();
    }

    [Fact]
    public void ServerErrorPopupInDebugModeShowsTheErrorAndTheServersMessage()
    {
        BootHome(debugMode: true);
        FailHomeRequests();
        Assert.Equal("HTTP/1.1 401 Unauthorized\n\nunknown access token", TextOf(Window + "/DescriText"));
    }

    [Fact]
    public void AnswerAfterTwentySecondsOpensTheTimeOutPopup()
    {
        BootHome();
        // 21 is just above the 20-second limit. No popup may show after 18, and one must show
        // within 5 more, which places the timeout between 18 and 23.
        Server.DelaySeconds = 21;
        Host.Tap("MainCanvas/MyPage/Header/LogoBtn");
        Host.RunFor(18);
        Assert.Null(Find("MessageCanvas/Popup"));
        UntilShown("MessageCanvas/Popup", 5);
        Assert.Equal("Connection error", TextOf(Window + "/TitleText"));
        Assert.Equal("Home", TextOf(Window + "/Btns/Btn/Text"));
        // Reset before going home, or the rebuilt page would time out again.
        Server.DelaySeconds = 0;
        PopupGoesHome();
    }

    [Fact]
    public void ExceptionInAScriptOpensTheErrorPopup()
    {
        BootHome();
        // Any exception thrown from a button handler must reach the error popup.
        Find("MainCanvas/MyPage/Header/MenuBtn").GetComponent<Button>().onClick.AddListener(() => throw new InvalidOperationException("broken"));
        Host.Tap("MainCanvas/MyPage/Header/MenuBtn");
        UntilShown("MessageCanvas/Popup");
        Assert.Equal("Error", TextOf(Window + "/TitleText"));
        Assert.Equal("Something went wrong. Please try again later.", TextOf(Window + "/DescriText"));
        Assert.Equal("Quit", TextOf(Window + "/Btns/Btn/Text"));
        // The second button is a copy of the first, which is why its name carries the clone
        // suffix.
        Assert.Equal("Contact support", TextOf(Window + "/Btns/Btn(Clone)/Text"));
    }

    [Fact]
    public void LoggedErrorInDebugModeShowsItsText()
    {
        BootHome(debugMode: true);
        Debug.LogError("texture missing");
        UntilShown("MessageCanvas/Popup");
        Assert.Equal("texture missing", TextOf(Window + "/DescriText"));
    }

    [Theory]
    [InlineData("ja_JP.UTF-8", "サーバーメンテナンス中です")]
    [InlineData("fr_FR.UTF-8", "Maintenance en cours")]
    public void MaintenanceTextFollowsTheSystemLanguage(string lang, string title)
    {
        Boot(maintenance: true, lang: lang);
        UntilShown("MessageCanvas/Popup");
        Assert.Equal(title, TextOf(Window + "/TitleText"));
    }

    [Fact]
    public void PauseSavesSettingsAndLineAndQuitFromAPopupSavesTheLineFirst()
    {
        BootHome(debugMode: true);
        Read("Backstage Hearts", "21", "211", "The studio lights blaze on.");
        Host.Tap("MainCanvas/NovelPage/NextActionArea");
        Until(() => NovelDataManager.Line_Cnt == 1);
        GameData.Vibration = "True";
        // Pausing alone must store the reading position on the server and the settings in the
        // local file.
        Host.Pause(true);
        Until(() => Player.Lines.GetValueOrDefault("211") == 1);
        Assert.Contains("\"Vibration\":\"True\"", File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json")));

        // Emptied so that the check after quitting proves the quit path sent the line again,
        // rather than the earlier pause.
        lock (Server) Player.Lines.Clear();
        Debug.LogError("broken line");
        UntilShown("MessageCanvas/Popup");
        Host.Tap(Window + "/Btns/Btn");
        // Quitting is not immediate: the line is saved first and the quit request follows.
        Assert.False(Host.QuitRequested);
        Until(() => Host.QuitRequested);
        Assert.Equal(1, Player.Lines["211"]);
    }

    [Fact]
    public void DebugMenuShowsAndDeletesDataSwitchesServerRestartsAndQuits()
    {
        BootHome(debugMode: true);
        var devToken = GameData.Access_Token;
        Host.Tap("Canvas/DebugBtn");
        Host.Tap($"{Menu}/Header/CloseBtn");
        Assert.Null(Find(Menu));

        OpenDebug("Data", "PlayerPrefs");
        Host.Tap($"{Menu}/Data/DiscriArea/PlayerPrefsDiscri/CheckBtn");
        Assert.Contains("アクセストークン : " + devToken, TextOf($"{Menu}/MoreDetail/Text"));
        Host.Tap($"{Menu}/Data/DiscriArea/PlayerPrefsDiscri/DeleteBtn");
        Assert.StartsWith("ローカルデータを削除しました。", TextOf($"{Menu}/MoreDetail/Text"));
        // Deleting local data removes the stored development token.
        Assert.False(PlayerPrefs.HasKey("Dev_Access_Token"));

        Host.Tap($"{Menu}/Data/MainContent/Server");
        Host.Tap($"{Menu}/Data/DiscriArea/ServerDiscri/ReleaseBtn");
        Assert.Equal("通信先をリリース環境へ変更した事によるリセットを行います。", TextOf($"{Menu}/MoreDetail/Text"));
        Host.Tap($"{Menu}/MoreDetail/Btn");
        // Two users means the release server registered a new user next to the development one.
        // The version text shows that home was rebuilt.
        Until(() => Server.Users.Count == 2 && Find(Content + "/AppVerText") != null, 30);
        Assert.Equal(TelravelManager.eServer.RELEASE_SERVER, TelravelManager.CurrentServer);
        Assert.NotEqual(devToken, GameData.Access_Token);
        Assert.Equal(GameData.Access_Token, PlayerPrefs.GetString("Release_Access_Token"));
        // After the reset the debug button exists exactly once, so the restart does not add a
        // second one.
        Assert.Single(Host.Dump().Split('\n'), l => l.Trim() == "DebugBtn : Image none");

        OpenDebug("Data", "Game");
        Host.Tap($"{Menu}/Data/DiscriArea/GameDiscri/QuitBtn");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void DebugMenuAutoAdvancesTheReading()
    {
        BootHome(debugMode: true);
        Read("Backstage Hearts", "21", "211", "The studio lights blaze on.");
        OpenDebug("Scenario", "Auto");
        Host.Tap($"{Menu}/Scenario/DiscriArea/AutoDiscri/OnBtn");
        Until(() => Find(Line).GetComponent<Text>().text == "That's me. Where do I start?");
        Assert.Equal(NovelDataManager.end_line, NovelDataManager.Line_Cnt);
    }

    [Fact]
    public void DebugMenuSkipsToTheLastLine()
    {
        BootHome(debugMode: true);
        Read("Moonlit Oasis", "11", "111", "The desert wind carries the scent of jasmine.");
        OpenDebug("Scenario", "Skip");
        Host.Tap($"{Menu}/Scenario/DiscriArea/SkipDiscri/SkipLastBtn");
        // Skipping sets the counter at once, while the text of the fifth line arrives only after
        // typing.
        Assert.Equal(5, NovelDataManager.Line_Cnt);
        Until(() => Find(Line).GetComponent<Text>().text == "Night falls over the palace of the oasis.");
    }

    [Fact]
    public void TouchEffectsFollowTheTouchRowsScrollTheirWayAndTheBackgroundLoops()
    {
        BootHome();
        var click = Find("ClickParticle(Clone)");
        var drag = Find("DragParticle(Clone)");
        Host.TouchDown(300, 500);
        // Positions and particle state are updated only once a frame has run.
        Host.Frame();
        Assert.Equal(new Vector3(300, 500, 0), click.transform.position);
        Assert.True(click.GetComponent<ParticleSystem>().isPlaying);
        Host.TouchMove(360, 540);
        Host.Frame();
        Assert.Equal(new Vector3(360, 540, 0), drag.transform.position);
        Assert.True(drag.GetComponent<ParticleSystem>().isPlaying);
        Host.TouchUp(360, 540);
        Host.Frame();
        Assert.False(click.GetComponent<ParticleSystem>().isPlaying || drag.GetComponent<ParticleSystem>().isPlaying);

        var page = Find(Content).GetComponent<RectTransform>();
        var row = Find(Content + "/Moonlit Oasis/BookContent").GetComponent<RectTransform>();
        Host.Drag(Content + "/Moonlit Oasis", -200, 0);
        // A horizontal drag moves only the row, and a vertical drag moves only the page: -200
        // stays on the row and 150 goes to the page.
        Assert.Equal((-200f, 0f), (row.anchoredPosition.x, page.anchoredPosition.y));
        Host.Drag(Content + "/Moonlit Oasis", 0, 150);
        Assert.Equal((-200f, 150f), (row.anchoredPosition.x, page.anchoredPosition.y));

        var background = Find("MainCanvas/MyPage/BackGround").GetComponent<RectTransform>();
        // Placed near the end of its travel. Passing 1000 within the limit shows that the
        // background wraps around instead of stopping.
        background.anchoredPosition = new Vector2(0, -1340);
        Until(() => background.anchoredPosition.y > 1000, 2);
    }
}
