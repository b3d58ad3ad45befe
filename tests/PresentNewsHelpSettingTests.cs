/*
 * Tests for the presents, news, help and settings pages and the support-mail link, run by tapping
 * scene paths through Host and checking both the on-screen text and the Player record kept on the
 * server side. Most tests start with BootHome and reach a page through OpenFromMenu, which opens
 * the menu bar, taps a button and waits for a given object before letting the page settle.
 * ClaimAndClose waits for the popup, checks its message and dismisses it, so the next step sees
 * the list without the popup. The checks rest on seeded data: presents p1 and p2, news n1 and n2,
 * and help entries h1 to h3.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Presents, news, help, settings and the support mail, and the rules they rest on.</summary>
public class PresentNewsHelpSettingTests : AppTest
{
    const string Popup = "MessageCanvas/Popup/Window";
    const string Presents = "MainCanvas/Present/List/Content";
    const string News = "MainCanvas/News_text";
    const string Help = "MainCanvas/Help_text";
    const string Setting = "MainCanvas/Setting";

    /// <summary>
    /// The shown path is passed in because each page has its own readiness marker, often the last
    /// list row, so the asserts only run once the list is built.
    /// </summary>
    static void OpenFromMenu(string button, string shown)
    {
        Host.Tap("MainCanvas/MyPage/Header/MenuBtn");
        // The 0.3-second run gives the menu time to slide open before its buttons are tapped.
        Host.RunFor(0.3);
        Host.Tap("MenuBarCanvas/MenuPop/BtnsPopup/Content/" + button);
        UntilShown(shown);
        Host.RunFor(0.2);
    }

    static void ClaimAndClose(string button)
    {
        Host.Tap(button);
        UntilShown("MessageCanvas/Popup");
        Assert.Equal("You received your present.", TextOf(Popup + "/DescriText"));
        Host.Tap(Popup + "/Btns/Btn");
        // Half a second lets the list update after the claim, so later asserts see the claimed row
        // removed.
        Host.RunFor(0.5);
    }

    /// <summary>
    /// A row counts as unread only while its NewMarkImg child exists, so a null Find means read.
    /// </summary>
    static bool Unread(string row) => Find(News + "/List/Content/" + row + "/NewMarkImg") != null;

    [Fact]
    public void PresentsListWithDaysLeftClaimOneThenAllCreditsAndEmptiesTheList()
    {
        BootHome();
        OpenFromMenu("PresentBtn", Presents + "/p2");
        Assert.Equal("Welcome gift", TextOf(Presents + "/p1/TextBox/TitleText"));
        Assert.Equal("7 days left", TextOf(Presents + "/p1/LimitText"));
        Assert.Equal("30 days left", TextOf(Presents + "/p2/LimitText"));
        // The sprite name is checked because p2's thumbnail depends on the item it carries.
        Assert.Equal("present_ticket", Find(Presents + "/p2/ItemThum").GetComponent<Image>().sprite.name);

        ClaimAndClose(Presents + "/p1/GetBtn");
        // After claiming p1 the balances are 50 stones and 2 tickets. Claiming all then raises
        // tickets from 2 to 4 and leaves stones at 50, so the remaining present p2 adds tickets
        // only.
        Assert.Equal((50, 2), (Player.Stones, Player.Tickets));
        Assert.Null(Find(Presents + "/p1"));
        Assert.NotNull(Find(Presents + "/p2"));

        ClaimAndClose("MainCanvas/Present/AllGetBtn");
        Assert.Equal((50, 4), (Player.Stones, Player.Tickets));
        Assert.Equal(0, Find(Presents).transform.childCount);
        Assert.Equal("You have no presents.", TextOf("MainCanvas/Present/NoneText"));
        // Once the list is empty, the claim-all button's Button component is disabled, not just
        // hidden.
        Assert.False(Find("MainCanvas/Present/AllGetBtn").GetComponent<Button>().enabled);

        Host.Tap("MainCanvas/Present/Header/CloseBtn");
        UntilShown("MainCanvas/MyPage");
    }

    [Fact]
    public void DaysLeftFollowServerTimeTruncatedInTheUsersLanguage()
    {
        // The boot language string picks the user language, so the label below comes out in
        // Japanese.
        Boot(lang: "ja_JP.UTF-8");
        WaitHome();
        // Expiry is stored as Unix seconds. Setting it 2.9 days ahead checks that the days-left
        // label truncates: 2.9 becomes 2, not 3.
        Player.Presents["p1"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + (long)(2.9 * 86400);
        OpenFromMenu("PresentBtn", Presents + "/p1");
        Assert.Equal("あと2日", TextOf(Presents + "/p1/LimitText"));
    }

    [Fact]
    public void NewsListsOpensOneWithItsTextAndMarksItRead()
    {
        BootHome();
        OpenFromMenu("NewsBtn", News + "/List/Content/n2");
        Assert.Equal("2024/04/01", TextOf(News + "/List/Content/n1/DayText"));
        Assert.True(Unread("n1") && Unread("n2"));
        // The back button exists only while an article is open.
        Assert.Null(Find(News + "/Header/BackBtn"));

        Host.Tap(News + "/List/Content/n1");
        Assert.Equal("Welcome to the reader", TextOf(News + "/MoreNews/TitleBox/TitleText"));
        Assert.Equal("Read free prologues, then choose your story.\nNew chapters every month!", TextOf(News + "/MoreNews/DescriText"));
        // lastClip tells which slide animation ran: the Go clip on opening here and the Back clip
        // after going back.
        Assert.Equal("More_News_Go", Find(News + "/MoreNews").GetComponent<Animation>().lastClip);
        // The unread mark clears in the list at once, but the server record is updated
        // asynchronously, so the next line polls instead of asserting directly.
        Assert.False(Unread("n1"));
        Until(() => Player.PostsRead.Contains("n1"));
        // Only the opened article is marked read, and n2 stays unread.
        Assert.DoesNotContain("n2", Player.PostsRead);

        Host.Tap(News + "/Header/BackBtn");
        Assert.Null(Find(News + "/Header/BackBtn"));
        Assert.Equal("More_News_Back", Find(News + "/MoreNews").GetComponent<Animation>().lastClip);
        Host.Tap(News + "/Header/CloseBtn");
        UntilShown("MainCanvas/MyPage");
    }

    [Fact]
    public void UnreadMarksFollowWhatTheServerHasRead()
    {
        BootHome();
        // The read state is seeded on the server before the page opens, so the list must take its
        // unread marks from the server.
        Player.PostsRead.Add("n2");
        OpenFromMenu("NewsBtn", News + "/List/Content/n2");
        Assert.True(Unread("n1"));
        Assert.False(Unread("n2"));
    }

    [Fact]
    public void HelpListsOpensOneWithItsTextGoesBackAndHome()
    {
        BootHome();
        OpenFromMenu("HelpBtn", Help + "/List/Content/h3");
        Assert.Equal("How do I get tickets?", TextOf(Help + "/List/Content/h1/TitleText"));

        Host.Tap(Help + "/List/Content/h2");
        Assert.Equal("What are Honey Stones?", TextOf(Help + "/MoreHelp/TitleBox/TitleText"));
        Assert.Equal("Honey Stones unlock special choices and extra scenarios.", TextOf(Help + "/MoreHelp/DescriText"));
        Host.Tap(Help + "/Header/BackBtn");
        Assert.Null(Find(Help + "/Header/BackBtn"));
        Assert.Equal("More_Help_Back", Find(Help + "/MoreHelp").GetComponent<Animation>().lastClip);

        Host.Tap(Help + "/Header/HomeBtn");
        UntilShown("MainCanvas/MyPage");
    }

    [Fact]
    public void SettingsShowTheUserKeepTogglesLeftByHomeCopyTheIdAndOpenThePolicy()
    {
        BootHome();
        OpenFromMenu("SettingBtn", Setting);
        Assert.Equal(Player.Id, TextOf(Setting + "/Main/UserID/ValueText"));
        Assert.Equal("1.0.0", TextOf(Setting + "/Main/Version/ValueText"));
        Assert.Equal(SystemInfo.operatingSystem, TextOf(Setting + "/Main/OS/ValueText"));
        Assert.Equal("Settings", TextOf(Setting + "/Header/TitleText"));

        // Printed captures what the host logs during the tap, and the clipboard write and URL open
        // show up there as text.
        Assert.Contains("Clipboard " + Player.Id, Printed(() => Host.Tap(Setting + "/Main/UserID/CopyBtn")));
        Assert.Equal("Your user ID was copied.", TextOf(Popup + "/DescriText"));
        Host.Tap(Popup + "/Btns/Btn");
        Assert.Contains("OpenURL http://www.game-publisher.example/privacy.html", Printed(() => Host.Tap(Setting + "/Main/PrivacyBtn")));

        // The Sound toggle is tapped and Vibration is left alone. After Restart, Sound reads on
        // and Vibration reads off, so toggle state must survive a restart.
        Host.Tap(Setting + "/Main/Sound");
        Host.Tap(Setting + "/Header/HomeBtn");
        UntilShown("MainCanvas/MyPage");
        Restart();
        WaitHome();
        OpenFromMenu("SettingBtn", Setting);
        Assert.True(Find(Setting + "/Main/Sound").GetComponent<Toggle>().isOn);
        Assert.False(Find(Setting + "/Main/Vibration").GetComponent<Toggle>().isOn);
    }

    [Fact]
    public void LanguageChangeIsSavedSentAndReloadsTheLabels()
    {
        BootHome();
        OpenFromMenu("SettingBtn", Setting);
        Host.Tap(Setting + "/Main/LanguageBtn");
        Assert.Equal("Language", TextOf(Setting + "/Header/TitleText"));
        Assert.NotNull(Find(Setting + "/More/LanguageChangePopup/Content/en/CheckMark"));

        Host.Tap(Setting + "/More/LanguageChangePopup/Content/fr");
        // The chosen language is written to PlayerPrefs as soon as it is tapped, before the labels
        // change.
        Assert.Equal("fr", PlayerPrefs.GetString("User_Lang"));
        Assert.NotNull(Find(Setting + "/More/LanguageChangePopup/Content/fr/CheckMark"));
        Assert.Null(Find(Setting + "/More/LanguageChangePopup/Content/en/CheckMark"));
        // Labels reload asynchronously, so the test waits for the French Sound label before
        // checking that the server locale was updated.
        Until(() => TextOf(Setting + "/Main/Sound/Label") == "Son");
        Assert.Equal("fr", Player.Locale);
        Assert.Equal("Politique de confidentialité", TextOf(Setting + "/Main/PrivacyBtn/Text"));

        Host.Tap(Setting + "/Header/HomeBtn");
        UntilShown("MainCanvas/MyPage");
        OpenFromMenu("PresentBtn", Presents + "/p1");
        // The new language also applies to pages opened later, including the days-left text.
        Assert.Equal("7 jours restants", TextOf(Presents + "/p1/LimitText"));
    }

    [Fact]
    public void ErrorPopupsSecondButtonMailsSupportWithSubjectAndBody()
    {
        BootHome();
        // A listener that throws is added to the menu button, so tapping it sends an exception
        // through the app's error handling, which shows the popup.
        Find("MainCanvas/MyPage/Header/MenuBtn").GetComponent<Button>().onClick.AddListener(() => throw new InvalidOperationException("broken"));
        Host.Tap("MainCanvas/MyPage/Header/MenuBtn");
        UntilShown("MessageCanvas/Popup");
        // The error popup adds a cloned second button for contacting support next to its default
        // one.
        Assert.Equal("Contact support", TextOf(Popup + "/Btns/Btn(Clone)/Text"));

        var printed = Printed(() => Host.Tap(Popup + "/Btns/Btn(Clone)"));
        // The subject is URL-escaped and carries the store name and the player ID, and the body
        // starts right after it.
        Assert.Contains($"OpenURL mailto:support_en@mail.example?subject={Uri.EscapeDataString($"【Novel Reader -Google Play Store】Inquiry<{Player.Id}>")}&body=", printed);
        Assert.Contains(Uri.EscapeDataString("----- Below is The Same -----\nID : 【" + Player.Id + "】\nBundle : Novel Reader / 1.0.0\nOS : " + SystemInfo.operatingSystem), printed);
        // Contacting support opens mail without asking the app to quit.
        Assert.False(Host.QuitRequested);
    }

    [Fact]
    public void MailSubjectFollowsTheStoreAndTheLanguage()
    {
        Boot(lang: "fr_FR.UTF-8");
        // The store is set before WaitHome, so the mail subject is built with the App Store label.
        TelravelManager.CurrentStore = TelravelManager.eStore.APP_STORE;
        WaitHome();
        Find("MainCanvas/MyPage/Header/MenuBtn").GetComponent<Button>().onClick.AddListener(() => throw new InvalidOperationException("broken"));
        Host.Tap("MainCanvas/MyPage/Header/MenuBtn");
        UntilShown("MessageCanvas/Popup");
        var printed = Printed(() => Host.Tap(Popup + "/Btns/Btn(Clone)"));
        // With a French boot language, both the support address and the subject and body wording
        // switch to French.
        Assert.Contains($"mailto:support_fr@mail.example?subject={Uri.EscapeDataString($"【Novel Reader -App Store】Enquête<{Player.Id}>")}&body={Uri.EscapeDataString("\n\n----- Ci-dessous est le même -----")}", printed);
    }
}
