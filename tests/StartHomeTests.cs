/*
 * Tests for start-up, home, the menu bar and push-notification logging. Each one boots the app
 * through the AppTest helpers and checks the scene and the fake Server's state. Restart stands for
 * a later launch, so it is used to check first sign-up against later login and to pick up server
 * settings changed after boot. UntilHomeBuilt treats the version text as the sign that home is
 * fully built, and Cached points at the on-disk image cache for home.
 */
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Start-up, home, the menu bar and push notifications, and the rules they rest on.</summary>
public class StartHomeTests : AppTest
{
    const string Content = "MainCanvas/MyPage/Main/MainScrollView/MainContent";
    const string Popup = "MessageCanvas/Popup/Window";

    /// <summary>
    /// Home images are cached under DataPath in resource/texture/home, in one folder per kind, such
    /// as banner or book.
    /// </summary>
    string Cached(string folder, string file) => Path.Combine(DataPath, "resource/texture/home", folder, file);

    /// <summary>
    /// The version text is the readiness marker here, and the 30-second limit allows for
    /// first-start sign-up and image downloads.
    /// </summary>
    static void UntilHomeBuilt() => Until(() => Find(Content + "/AppVerText") != null, 30);

    [Fact]
    public void FirstStartSignsUpWithPickUpThenLaterStartLogsIn()
    {
        Boot();
        UntilShown("SubCanvas/PickUpTitle", 30);
        UntilHomeBuilt();
        // On the first start exactly one user is created, and its token key is stored in
        // PlayerPrefs for later launches.
        var token = Assert.Single(Server.Users).Key;
        Assert.Equal(token, PlayerPrefs.GetString("Dev_Access_Token"));
        Assert.Equal("Arabian Nights Love Story", TextOf("SubCanvas/PickUpTitle/Content/Senya/Title"));

        Restart();
        UntilHomeBuilt();
        Host.RunFor(0.5);
        // After Restart the server still holds that one user, so the stored token is used to log
        // in and no new sign-up happens. The pick-up title is not shown again.
        Assert.Equal(token, Assert.Single(Server.Users).Key);
        Assert.Null(Find("SubCanvas/PickUpTitle"));
    }

    [Fact]
    public void NewerRequiredVersionOpensForceUpdateWhoseButtonOpensTheStore()
    {
        BootHome();
        // The required version is raised after the first boot, and Restart makes the start-up
        // check see it.
        Server.ForceUpdateVersion = "1.0.1";
        Restart();
        UntilShown("MessageCanvas/Popup");
        Assert.Equal("Update required", TextOf(Popup + "/TitleText"));
        // The force-update popup stops start-up before home is built.
        Assert.Null(Find("MainCanvas/MyPage"));
        var printed = Printed(() => Host.Tap(Popup + "/Btns/Btn"));
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.example.novelreader", printed);
    }

    [Fact]
    public void RequiredVersionNotAboveTheAppsOpensHome()
    {
        BootHome();
        // Because 0.9.9 is below the app's 1.0.0, the version check passes and home opens without
        // a popup.
        Server.ForceUpdateVersion = "0.9.9";
        Restart();
        UntilHomeBuilt();
        Assert.Null(Find("MessageCanvas/Popup"));
    }

    [Fact]
    public void MaintenanceOpensPopupWhoseButtonQuits()
    {
        Boot(maintenance: true);
        UntilShown("MessageCanvas/Popup");
        Assert.Equal("Ongoing maintenance", TextOf(Popup + "/TitleText"));
        // Under maintenance, start-up stops before sign-up, so the server holds no users.
        Assert.Empty(Server.Users);
        Host.Tap(Popup + "/Btns/Btn");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void HomeShowsBalancesBannersBooksAndVersionThenReloads()
    {
        BootHome();
        Assert.Equal("30", TextOf("MainCanvas/MyPage/Header/StoneBtn/Text"));
        Assert.Equal("2", TextOf("MainCanvas/MyPage/Header/TicketBtn/Text"));
        Assert.Equal(2, Find(Content + "/Banner/Content").transform.childCount);
        Assert.Equal("mark_on", Find(Content + "/Banner/Marks/0").GetComponent<Image>().sprite.name);
        // Both banners are built, and the downloaded banner and cover files are written to the
        // cache.
        Assert.True(File.Exists(Cached("banner", "banner_2.png")) && File.Exists(Cached("book", "cover_23.png")));
        Assert.Equal("Moonlit Oasis\nThe Vizier's Oath", TextOf(Content + "/New arrivals/BookContent/13/TitleText"));
        Assert.NotNull(Find(Content + "/New arrivals/BookContent/13/Thum/NewMark"));
        Assert.NotNull(Find(Content + "/Backstage Hearts/BookContent/23/Thum/CommingSoonImg"));
        // A coming-soon book has no Button component, so it cannot be opened.
        Assert.Null(Find(Content + "/Backstage Hearts/BookContent/23").GetComponent<Button>());
        Assert.NotNull(Find(Content + "/Moonlit Oasis/BookContent/11/PrologueFlg"));
        Assert.Null(Find(Content + "/Moonlit Oasis/BookContent/12/PrologueFlg"));
        Assert.Equal("App Ver 1.0.0", TextOf(Content + "/AppVerText"));

        // The logo reloads balances and progress from the server.
        Player.Stones = 99;
        Player.Finished.Add("121");
        Host.Tap("MainCanvas/MyPage/Header/LogoBtn");
        Until(() => Find("MainCanvas/MyPage/Header/StoneBtn/Text")?.GetComponent<Text>().text == "99");
        // The progress bar is polled because the logo reload fetches the progress from the server
        // asynchronously.
        Until(() => Find(Content + "/Moonlit Oasis/BookContent/12/ProgressBar")?.GetComponent<Slider>().value > 0.3f);

        // Pulling the page down builds it again.
        var page = Find("MainCanvas/MyPage");
        Host.Drag("MainCanvas/MyPage/Main/MainScrollView", 0, -400);
        // page refers to the old MyPage object. Once Unity destroys it, it compares as false,
        // which shows that the pull rebuilt the page rather than refreshing it in place.
        Until(() => !page && Find(Content + "/AppVerText") != null);

        // A left flick in the banner band shows the next banner and its mark.
        Host.Flick(true, 1500);
        // The flick is a left swipe at height 1500. The active mark moves from banner 0 to banner
        // 1.
        Until(() => Find(Content + "/Banner/Marks/1").GetComponent<Image>().sprite.name == "mark_on");
    }

    [Fact]
    public void HomeBuildsWhenOnlySomeImagesAreCached()
    {
        BootHome();
        // Two cached files are deleted, and after Restart they are downloaded again while home
        // still builds with both banners.
        File.Delete(Cached("book", "cover_12.png"));
        File.Delete(Cached("banner", "banner_1.png"));
        Restart();
        UntilHomeBuilt();
        Assert.Equal(2, Find(Content + "/Banner/Content").transform.childCount);
        Assert.True(File.Exists(Cached("book", "cover_12.png")) && File.Exists(Cached("banner", "banner_1.png")));
    }

    [Fact]
    public void HomeBuildsWithNoCategories()
    {
        BootHome();
        Data["categories"] = new JsonArray();
        Restart();
        UntilHomeBuilt();
        Assert.Null(Find(Content + "/Moonlit Oasis"));
        // With no categories, home still finishes building and the connecting overlay is removed.
        Assert.Null(Find("ConnectingCanvas/Createing"));
    }

    [Fact]
    public void MenuOpensClosesAndOpensEachPage()
    {
        BootHome();
        var menu = Find("MenuBarCanvas/MenuPop").GetComponent<RectTransform>();
        Host.Tap("MainCanvas/MyPage/Header/MenuBtn");
        // When the menu is open it sits at x = 387.5, and the CloseTouch image is enabled so a tap
        // outside can close it.
        Until(() => menu.anchoredPosition.x == 387.5f && Find("MenuBarCanvas/MenuPop/CloseTouch").GetComponent<Image>().enabled);
        Assert.Equal("Shop", TextOf("MenuBarCanvas/MenuPop/BtnsPopup/Content/ShopBtn/Text"));
        Host.Tap("MenuBarCanvas/MenuPop/CloseTouch");
        Until(() => menu.anchoredPosition.x == -10f);

        foreach (var (button, page) in new[] { ("ShopBtn", "MainCanvas/Shop"), ("NewsBtn", "MainCanvas/News_text"),
            ("PresentBtn", "MainCanvas/Present"), ("SettingBtn", "MainCanvas/Setting"), ("HelpBtn", "MainCanvas/Help_text"),
            ("AlbumBtn", "SubCanvas/Album") })
        {
            Host.Tap("MenuBarCanvas/MenuPop/BtnsPopup/Content/" + button);
            UntilShown(page);
            // Each menu button opens its page and also slides the menu back to its closed position
            // at -10.
            Until(() => menu.anchoredPosition.x == -10f);
        }
    }

    [Fact]
    public void PushTokenAndMessagesAreLogged()
    {
        // Boot runs inside Printed so that the logs written at start-up, including the token line,
        // are captured.
        var printed = Printed(() =>
        {
            Boot(debugMode: true);
            UntilHomeBuilt();
            // HostSend delivers a fake push message from the named sender, which the app logs with
            // that sender name.
            Firebase.Messaging.FirebaseMessaging.HostSend("news-sender");
        });
        Assert.Contains("Received Registration Token: ", printed);
        Assert.Contains("Received a new message from: news-sender", printed);
    }
}
