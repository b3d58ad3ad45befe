/*
 * Plays the reading side of the app: opening book pages, resuming chapters at a saved line,
 * tapping through lines, choices, extra scenarios, chapter ends and the character choice. Results
 * are checked against shown text, sprite and texture names, camera effects, the test server's
 * player record and the resource cache on disk. Player state such as finished chapters, saved
 * lines, names and balances is set on the server before the screen that reads it opens; HomeReady
 * restarts the app after setting it. The helpers wait for the connecting indicator and loading
 * popup to go before a test goes on.
 */
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The book page, name input, reading, choices, extra scenarios, chapter end and character choice, and
/// the rules they rest on.</summary>
public class BookReadingTests : AppTest
{
    const string Shelf = "MainCanvas/MyPage/Main/MainScrollView/MainContent/Moonlit Oasis/BookContent/";
    const string Book = "SubCanvas/BookChoice/";
    const string Pages = Book + "BookChoicePopups/ChapterView/Content/";
    const string Start = Book + "ChoiceGameStart/Content/";
    const string Novel = "MainCanvas/NovelPage/";
    const string Line = Novel + "TextBox/SelifTextBox/Image/Text";
    const string Popup = "MessageCanvas/Popup/Window";

    /// <summary>Home with the prologue read and the hero named, so a chapter starts without prompts.</summary>
    void HomeReady(int stones = 30, int tickets = 2)
    {
        // The player record is changed after BootHome, so the app is restarted and brought home
        // again to read the finished prologue, the name and the balances.
        BootHome();
        Player.Finished.Add("111");
        Player.Names["1"] = new HeroName("Oda", "Sara");
        (Player.Stones, Player.Tickets) = (stones, tickets);
        Restart();
        WaitHome();
    }

    static void OpenBook(string book, string chapter)
    {
        Host.Tap(Shelf + book);
        // The chapter's page existing is not enough; the connecting indicator must also be gone
        // before the test goes on.
        Until(() => Find(Pages + chapter) != null && Find("ConnectingCanvas/Createing") == null);
    }

    /// <summary>Opens the book and resumes the chapter at the line the server holds.</summary>
    void Resume(string book, string chapter, int line)
    {
        // The saved line is set on the server first; LoadGameBtn then continues from that line
        // rather than from the chapter's start.
        Player.Lines[chapter] = line;
        OpenBook(book, chapter);
        Host.Tap(Pages + chapter + "/Content/StartBtn");
        UntilShown(Start + "LoadGameBtn");
        Host.Tap(Start + "LoadGameBtn");
    }

    static void GoHome()
    {
        Host.Tap(Novel + "HomeBtn");
        // Home counts as reached once book 12 is on the shelf and neither the loading popup nor
        // the connecting indicator remains.
        Until(() => Find(Shelf + "12") != null && Find("SubCanvas/Loading") == null && Find("ConnectingCanvas/Createing") == null);
    }

    /// <summary>
    /// Null while no reading page exists, so UntilLine can poll before the page is built.
    /// </summary>
    static string Shown() => Find(Line)?.GetComponent<Text>().text;

    static void UntilLine(string text, double seconds = 20) => Until(() => Shown() == text, seconds);

    static void Next()
    {
        Host.RunFor(0.1);
        Host.Tap(Novel + "NextActionArea");
    }

    static string Sprite(string path) => Find(path).GetComponent<Image>().sprite?.name;

    static string Texture(string path) => Find(path).GetComponent<RawImage>().texture?.name;

    /// <summary>
    /// Single fails unless exactly one marker shows mark_on, so this also checks that only one page
    /// is marked.
    /// </summary>
    static string OnMark(string marks) => Find(marks).transform.Cast<Transform>().Single(t => t.GetComponent<Image>().sprite.name == "mark_on").name;

    [Fact]
    public void BookPageLocksChaptersFlicksAndStartsANewChapterWithATicket()
    {
        // Finishing the prologue opens chapter 121 only; 122 stays locked until 121 is finished,
        // as the next test shows.
        HomeReady();
        OpenBook("12", "123");
        Assert.Null(Find(Pages + "121/Content/StartBtn/LockBtnImg"));
        Assert.NotNull(Find(Pages + "122/Thumbnail/No_Open"));
        Assert.NotNull(Find(Pages + "122/Content/StartBtn/LockBtnImg"));
        Assert.Null(Find(Pages + "122/Content/StartBtn").GetComponent<Button>());
        Assert.NotNull(Find(Pages + "123/Thumbnail/CommingSoon"));
        Assert.Equal("0", OnMark(Book + "BookChoicePopups/Marks"));

        // Each button tap and each flick moves one page: right, then a right flick, goes from 0 to
        // 2; left, then a left flick, comes back to 0. On page 2 the content's x, rounded to whole
        // units, is -2159.
        Host.Tap(Book + "BookChoicePopups/RightBtn");
        Host.Flick(true, 960);
        Host.RunFor(1.2);
        Assert.Equal("2", OnMark(Book + "BookChoicePopups/Marks"));
        Assert.Equal(-2159, Find(Pages.TrimEnd('/')).transform.localPosition.x, 0);
        Host.Tap(Book + "BookChoicePopups/LeftBtn");
        Host.Flick(false, 960);
        Assert.Equal("0", OnMark(Book + "BookChoicePopups/Marks"));

        Host.Tap(Pages + "121/Content/StartBtn");
        UntilLine("Moonlight pours over the palace garden.");
        Assert.Equal(1, Player.Tickets);
        Assert.Equal(0, Player.Lines["121"]);
    }

    [Fact]
    public void ABookWithNoChaptersYetEndsItsLoading()
    {
        BootHome();
        // Book 13's chapter list is emptied in the server data; the test passes once the book
        // popup is up and the connecting indicator has gone, so loading ends even with nothing to
        // show.
        Data["books"].AsArray().Single(b => (string)b["id"] == "13")["chapters"] = new JsonArray();
        Host.Tap(Shelf + "13");
        Host.RunFor(1);
        Until(() => Find(Book + "BookChoicePopups") != null && Find("ConnectingCanvas/Createing") == null);
    }

    [Fact]
    public void ChapterOpensWhenThePreviousIsFinishedAndTheBookOpensOnTheNextPage()
    {
        HomeReady();
        // Finishing 121 is enough to unlock 122 and to make the book open on 122's page, marker 1.
        Player.Finished.Add("121");
        OpenBook("12", "123");
        Assert.Null(Find(Pages + "122/Thumbnail/No_Open"));
        Assert.NotNull(Find(Pages + "122/Content/StartBtn").GetComponent<Button>());
        Assert.Equal("The vizier whispers a warning.", TextOf(Pages + "122/Content/Description"));
        Assert.NotNull(Find(Pages + "123/Content/StartBtn/LockBtnImg"));
        Assert.Equal("Finish the previous chapter to unlock this one.", TextOf(Pages + "123/Content/Description"));
        Assert.Equal("1", OnMark(Book + "BookChoicePopups/Marks"));
    }

    [Fact]
    public void WithNoTicketStartingAChapterOpensTheSubShopForOneTicket()
    {
        HomeReady(tickets: 0);
        OpenBook("12", "121");
        Host.Tap(Pages + "121/Content/StartBtn");
        UntilShown("SubCanvas/SubShop/Window/TicketContent");
        Assert.Equal("1 Ticket", TextOf("SubCanvas/SubShop/Window/TicketContent/DiscriBox/ItemName"));
        Assert.Null(Find("SubCanvas/SubShop/Window/StoneContent"));
        Assert.Null(Find("MainCanvas/NovelPage"));
    }

    [Fact]
    public void HeroNameInputDuringAPrologueRejectsSpacesSavesAndShowsTheName()
    {
        BootHome();
        Resume("11", "111", 2);
        UntilLine("Tell me, so that the oasis may remember you.");
        Next();
        UntilShown("SubCanvas/NameInput");
        Host.RunFor(0.2);
        Assert.Null(Find("SubCanvas/NameInput/Window/CloseBtn"));
        Assert.Equal("Layla", TextOf("SubCanvas/NameInput/Window/FirstNameField/Placeholder"));

        // A space inside the name is refused with a popup. The saved name keeps the default last
        // name, Amari, and is shown first name first, as Sara Amari.
        Host.Type("SubCanvas/NameInput/Window/FirstNameField", "Sa ra");
        Host.Tap("SubCanvas/NameInput/Window/OkBtn");
        Assert.Equal("Names must not be empty or contain spaces.", TextOf(Popup + "/DescriText"));
        Host.Tap(Popup + "/Btns/Btn");
        Host.Type("SubCanvas/NameInput/Window/FirstNameField", "Sara");
        Host.Tap("SubCanvas/NameInput/Window/OkBtn");
        UntilLine("I am Sara Amari.");
        Assert.Equal(new HeroName("Amari", "Sara"), Player.Names["1"]);
        Assert.Equal("Sara Amari", TextOf(Novel + "TextBox/NameWindow/Text"));
    }

    [Theory]
    [InlineData("Ta\u3000ro", null)]
    [InlineData("", "Layla")]
    public void HeroNameWithASpaceIsRefusedAndAnEmptyOneKeepsTheDefault(string typed, string saved)
    {
        BootHome();
        OpenBook("12", "121");
        Host.Tap(Book + "BookChoicePopups/ChangeNameBtn");
        UntilShown("SubCanvas/NameInput");
        Host.Type("SubCanvas/NameInput/Window/FirstNameField", typed);
        Host.Tap("SubCanvas/NameInput/Window/OkBtn");
        Host.RunFor(1);
        Assert.Equal(saved, Player.Names.GetValueOrDefault("1")?.FirstName);
        Assert.Equal(saved == null ? "Check" : "Hero name", TextOf(Popup + "/TitleText"));
    }

    [Fact]
    public void NamesSavedOnABookPageReachTheNameInputAndTheChapterStartedNext()
    {
        BootHome();
        OpenBook("12", "121");
        // With no name yet, starting 121 asks for one first; the saved Nadia then becomes the
        // input's placeholder and appears in the chapter's second line. The prologue is unread
        // here, so the second start passes a NoReadPrologue prompt, answered yes.
        Host.Tap(Pages + "121/Content/StartBtn");
        UntilShown("SubCanvas/NameInput");
        Host.Type("SubCanvas/NameInput/Window/LastNameField", "Haddad");
        Host.Type("SubCanvas/NameInput/Window/FirstNameField", "Nadia");
        Host.Tap("SubCanvas/NameInput/Window/OkBtn");
        Until(() => Find("SubCanvas/NameInput") == null);
        Assert.Equal(new HeroName("Haddad", "Nadia"), Player.Names["1"]);
        Host.Tap(Popup + "/Btns/Btn");

        Host.Tap(Book + "BookChoicePopups/ChangeNameBtn");
        UntilShown("SubCanvas/NameInput");
        Assert.Equal("Nadia", TextOf("SubCanvas/NameInput/Window/FirstNameField/Placeholder"));
        Host.Tap("SubCanvas/NameInput/Window/CloseBtn");
        Host.Tap(Pages + "121/Content/StartBtn");
        Host.Tap(Book + "NoReadPrologue/YesBtn");
        UntilLine("Moonlight pours over the palace garden.");
        Next();
        UntilLine("Nadia, you came after all.");
    }

    [Fact]
    public void ReadingTypesEachLinePutsNamesInAndSwitchesTheEffects()
    {
        HomeReady();
        OpenBook("12", "121");
        Host.Tap(Pages + "121/Content/StartBtn");
        // A tap while the first line is typed out shows it whole, as on every line; the next tap goes on.
        Until(() => Shown()?.Length > 0, 20);
        Host.Tap(Novel + "NextActionArea");
        Host.RunFor(0.2);
        Assert.Equal("Moonlight pours over the palace garden.", Shown());
        // The first line sets the garden background and a filter at 0.4 alpha, compared to 3
        // decimals; the second line removes the filter.
        Assert.Equal("bg_garden.jpg", Texture(Novel + "Bg"));
        Assert.NotNull(Find(Novel + "Filter"));
        Assert.Equal(0.4f, Find(Novel + "Filter").GetComponent<Image>().color.a, 3);

        // 0.2 seconds into the second line, the text already starts with the hero's first name but
        // is not yet whole; one tap completes it.
        Next();
        Host.RunFor(0.2);
        Assert.StartsWith("Sara", Shown());
        Assert.NotEqual("Sara, you came after all.", Shown());
        Host.Tap(Novel + "NextActionArea");
        Host.RunFor(0.2);
        Assert.Equal("Sara, you came after all.", Shown());
        Assert.Equal("Karim", TextOf(Novel + "TextBox/NameWindow/Text"));
        Assert.Equal("pt_karim.png", Texture(Novel + "Characters/Center"));
        Assert.Null(Find(Novel + "Filter"));

        Next();
        // The flashback lines turn on the camera's SepiaTone and the ReminiFilter; the line after
        // them turns both off, and the thunder line waits for ScreenOverlay.
        UntilLine("Long ago, a boy hid in this very garden, crying.");
        Assert.True(Find("ViewCamera").GetComponent<UnityStandardAssets.ImageEffects.SepiaTone>().enabled);
        Assert.NotNull(Find(Novel + "ReminiFilter"));
        Next();
        UntilLine("You found me that night, Oda. I never forgot.");
        Next();
        UntilLine("The ground trembles faintly.");
        Assert.False(Find("ViewCamera").GetComponent<UnityStandardAssets.ImageEffects.SepiaTone>().enabled);
        Assert.Null(Find(Novel + "ReminiFilter"));
        Next();
        UntilLine("The lanterns sway on their chains.");
        Next();
        Until(() => Find("ViewCamera").GetComponent<UnityStandardAssets.ImageEffects.ScreenOverlay>().enabled);
        UntilLine("Thunder splits the sky!");

        GoHome();
        // Lines count from 0 (the garden line) to 6 (the thunder line), so going home saves 6.
        Assert.Equal(6, Player.Lines["121"]);
    }

    [Fact]
    public void StoneChoiceSpendsStonesAndJumpsAndOnceChosenIsFree()
    {
        HomeReady();
        Resume("12", "121", 7);
        UntilShown(Novel + "Choices/Choice1");
        Assert.Equal("choice_free", Sprite(Novel + "Choices/Choice0"));
        Assert.Equal("choice_stone", Sprite(Novel + "Choices/Choice1"));
        Assert.Equal("20", TextOf(Novel + "Choices/Choice1/StoneCntText"));
        Until(() => TextOf(Novel + "Choices/ShopBtn/Text") == "30");
        Host.Tap(Novel + "Choices/Choice1");
        UntilLine("Under the storm, he holds you close and does not let go.");
        // 30 - 20 leaves 10; Choice1 is recorded as 121-c2 and grants the still a_121.
        Assert.Equal(10, Player.Stones);
        Assert.Contains("121-c2", Player.Choices["121"]);
        Until(() => Player.Albums.Contains("a_121"));

        GoHome();
        // Resumed again, the bought option shows as chosen, with no price, and costs nothing: the
        // balance stays at 10.
        Resume("12", "121", 7);
        UntilShown(Novel + "Choices/Choice1");
        Until(() => Sprite(Novel + "Choices/Choice1") == "choice_stone_chosen");
        Assert.Equal("", TextOf(Novel + "Choices/Choice1/StoneCntText"));
        Host.Tap(Novel + "Choices/Choice1");
        UntilLine("Under the storm, he holds you close and does not let go.");
        Assert.Equal(10, Player.Stones);
    }

    [Fact]
    public void ChoiceAndJumpBlockMoveToTheirLines()
    {
        HomeReady();
        Resume("12", "121", 7);
        UntilLine("Come with me, quickly!");
        Host.RunFor(0.1);
        Host.Tap(Novel + "Choices/Choice0");
        // A tap while the line after the choice, then after the jump, is typed out shows it whole.
        Next();
        Host.RunFor(0.2);
        Assert.Equal("I take his hand and we run for the gallery.", Shown());
        Assert.Equal("Sara", TextOf(Novel + "TextBox/NameWindow/Text"));
        Assert.Null(Find(Novel + "Choices/Choice1"));
        Until(() => Player.Choices.GetValueOrDefault("121")?.Contains("121-c1") == true);
        Next();
        Next();
        Host.RunFor(0.2);
        Assert.Equal("The storm is passing. Stay with me until dawn.", Shown());
        Assert.Null(Find("SubCanvas/FinishChapter"));
        Assert.Equal(10, NovelDataManager.Line_Cnt);
        Assert.Equal(30, Player.Stones);
    }

    [Fact]
    public void TooFewStonesOpenTheSubShopWithTheSmallestPackThatCoversAndItsStoneShop()
    {
        // With 79 stones, Choice2's 120 is out of reach, and a 40 pack would give only 119, so the
        // sub shop offers honey_stone_100 and no stone is spent.
        HomeReady(79);
        Resume("12", "121", 7);
        UntilShown(Novel + "Choices/Choice2");
        Until(() => TextOf(Novel + "Choices/ShopBtn/Text") == "79");
        Host.Tap(Novel + "Choices/Choice2");
        UntilShown("SubCanvas/SubShop/Window/StoneContent");
        Assert.Equal("honey_stone_100", SubShopCtr.Product_ID);
        Assert.Equal("×100", TextOf("SubCanvas/SubShop/Window/StoneContent/DiscriBox/Text"));
        Assert.Equal("120", TextOf("SubCanvas/SubShop/Window/Choice/StoneCntText"));
        Assert.Equal(79, Player.Stones);

        // Its stone shop button opens the full shop on the stone tab.
        Host.Tap("SubCanvas/SubShop/Window/StoneShop");
        UntilShown("SubCanvas/Shop/HoneyStoneShop/Content/honey_stone_20");
    }

    [Fact]
    public void ExtraScenarioIsBoughtReadAndLeftBackToTheNextLine()
    {
        HomeReady();
        Player.Finished.Add("121");
        Resume("12", "122", 1);
        UntilLine("Behind a tapestry, a hidden door stands ajar.");
        Next();
        UntilShown(Novel + "ExScenario/AccruePopup");
        Host.Tap(Novel + "ExScenario/AccruePopup");
        const string Buy = Novel + "ExScenario/DescriPopup/PurChaseContent/";
        Assert.Equal("Karim's Memory", TextOf(Buy + "TextBox/TitleText"));
        Assert.Equal("10", TextOf(Buy + "StillPurchaseBtn/StoneCntText"));
        // Buying costs 10 stones (30 down to 20), records 122-x1 and leaves the scenario's garden
        // background in the cache under DataPath.
        Host.Tap(Buy + "StillPurchaseBtn");
        UntilLine("I was nine years old when a traveller found me crying here.");
        Assert.Equal(20, Player.Stones);
        Assert.Contains("122-x1", Player.Choices["122"]);
        Assert.True(File.Exists(Path.Combine(DataPath, "resource/texture/adventure/background/bg_garden.jpg")));
        Next();
        UntilLine("A small hand held out a jasmine flower.");
        Next();
        // After its two lines, the extra scenario ends and reading returns to the line after the
        // offer, with the still a_129 now owned.
        UntilLine("Will you trust me, Sara?");
        Assert.False(NovelDataManager.ExScenario);
        Assert.Contains("a_129", Player.Albums);
        Assert.Equal("choice_still_stone", Sprite(Novel + "Choices/StillChoice0"));
    }

    [Fact]
    public void ExtraScenarioButtonLivesOnInItsChapterAndGoesInAnother()
    {
        HomeReady();
        Player.Finished.Add("121");
        Resume("12", "122", 1);
        UntilLine("Behind a tapestry, a hidden door stands ajar.");
        Next();
        UntilShown(Novel + "ExScenario/AccruePopup/CloseBtn");
        Host.Tap(Novel + "ExScenario/AccruePopup/CloseBtn");
        Assert.NotNull(Find(Novel + "ExScenarioBtn"));
        Next();
        UntilLine("Will you trust me, Sara?");
        Assert.NotNull(Find(Novel + "ExScenarioBtn"));
        Assert.Equal(19, NovelExScenarioCtr.ExScenarioBtn_HP);

        GoHome();
        Resume("12", "122", 2);
        UntilLine("Will you trust me, Sara?");
        Assert.NotNull(Find(Novel + "ExScenarioBtn"));
        Host.Tap(Novel + "ExScenarioBtn");
        UntilShown(Novel + "ExScenario/AccruePopup");

        GoHome();
        Resume("12", "121", 1);
        UntilLine("Sara, you came after all.");
        Assert.Null(Find(Novel + "ExScenarioBtn"));
        Assert.False(NovelDataManager.ExScenario_Btn);
    }

    [Fact]
    public void ChapterEndGivesTheStoneRewardOnceAndReplaysWithATicket()
    {
        HomeReady();
        Resume("12", "121", 10);
        UntilLine("The storm is passing. Stay with me until dawn.");
        Next();
        UntilShown("SubCanvas/FinishChapterStoneGet");
        Assert.Equal("Chapter 1 complete", TextOf("SubCanvas/FinishChapter/Content/TitleText"));
        Assert.NotNull(Find("SubCanvas/FinishChapter/Content/NextChapterBtn"));
        Assert.Null(Find("SubCanvas/FinishChapter/Content/HomeBtn"));
        Assert.Equal("Honey Stones×10", TextOf("SubCanvas/FinishChapterStoneGet/Window/GetText"));
        Assert.Equal(40, Player.Stones);
        Assert.Contains("121", Player.Finished);
        Host.Tap("SubCanvas/FinishChapterStoneGet/ReceiveBtn");
        Until(() => Find("SubCanvas/FinishChapterStoneGet") == null);

        // OneMore replays from the first line at the cost of a ticket, 2 down to 1.
        Host.Tap("SubCanvas/FinishChapter/Content/OneMoreBtn");
        UntilLine("Moonlight pours over the palace garden.");
        Assert.Equal(1, Player.Tickets);
        Assert.Null(Find("SubCanvas/FinishChapter"));
    }

    [Fact]
    public void ChapterEndWithNoTicketOffersOneThenOpensTheNextChapterOnTheBookPage()
    {
        HomeReady(tickets: 0);
        // 121 is already finished, so no stone reward appears; with no ticket, OneMore opens the
        // sub shop instead of replaying.
        Player.Finished.Add("121");
        Resume("12", "121", 10);
        UntilLine("The storm is passing. Stay with me until dawn.");
        Next();
        UntilShown("SubCanvas/FinishChapter/Content/NextChapterBtn");
        Until(() => TextOf("SubCanvas/FinishChapter/Content/TicketBox/Text") == "0");
        Host.Tap("SubCanvas/FinishChapter/Content/OneMoreBtn");
        UntilShown("SubCanvas/SubShop/Window/TicketContent");
        Assert.Equal("1 Ticket", TextOf("SubCanvas/SubShop/Window/TicketContent/DiscriBox/ItemName"));
        Host.Tap("SubCanvas/SubShop/Window/CloseBtn");
        // NextChapter opens the book page on chapter 122, marker 1.
        Host.Tap("SubCanvas/FinishChapter/Content/NextChapterBtn");
        Until(() => Find(Pages + "122/Content/StartBtn") != null && Find("ConnectingCanvas/Createing") == null);
        Assert.Null(Find("SubCanvas/FinishChapterStoneGet"));
        Assert.Equal("1", OnMark(Book + "BookChoicePopups/Marks"));

        // A name saved here, over the finished reading page, is only saved.
        Host.Tap(Book + "BookChoicePopups/ChangeNameBtn");
        UntilShown("SubCanvas/NameInput");
        Host.RunFor(0.2);
        // Outside the prologue the name input has a close button; saving changes only the first
        // name, keeps Oda, and logs no error.
        Assert.NotNull(Find("SubCanvas/NameInput/Window/CloseBtn"));
        Host.Type("SubCanvas/NameInput/Window/FirstNameField", "Nadia");
        Host.Tap("SubCanvas/NameInput/Window/OkBtn");
        Until(() => Find("SubCanvas/NameInput") == null);
        Host.RunFor(0.5);
        Assert.Equal(new HeroName("Oda", "Nadia"), Player.Names["1"]);
        Assert.Equal("Hero name", TextOf(Popup + "/TitleText"));
        Assert.Empty(Errors);
        Host.Tap(Popup + "/Btns/Btn");
        Host.Tap(Book + "BookChoicePopups/CloseBtn");
        UntilShown("MainCanvas/MyPage");
    }

    [Fact]
    public void PrologueEndOpensTheCharacterChoiceWhoseCardOpensItsBook()
    {
        BootHome();
        Resume("11", "111", 5);
        UntilLine("Night falls over the palace of the oasis.");
        Next();
        UntilShown("SubCanvas/CharacterChoice/CharaView/Content/13/ChoiceBtn");
        Assert.Equal("Karim", TextOf("SubCanvas/CharacterChoice/CharaView/Content/12/CharaName/NameText"));
        UntilShown("SubCanvas/StoneGet");
        Assert.Equal("Honey Stones×5", TextOf("SubCanvas/StoneGet/Window/GetText"));
        Assert.Contains("111", Player.Finished);
        // One right flick moves the choice to marker 1; tapping card 13 opens book 13 on chapter
        // 131 and closes the choice.
        Host.Flick(true, 960);
        Assert.Equal("1", OnMark("SubCanvas/CharacterChoice/Marks"));

        Host.Tap("SubCanvas/CharacterChoice/CharaView/Content/13/ChoiceBtn");
        Until(() => Find(Pages + "131/Content/StartBtn") != null);
        Assert.Null(Find("SubCanvas/CharacterChoice"));
        Assert.False(BookChoiceCtr.Prologue_flg);
    }

    [Fact]
    public void ResourceCacheRefetchesMissingFilesMissingMetaAndStaleImagesOnly()
    {
        BootHome();
        string Bg(string f) => Path.Combine(DataPath, "resource/texture/adventure/background", f);
        string Pt(string f) => Path.Combine(DataPath, "resource/texture/adventure/portrait", f);
        void ReadPrologue()
        {
            OpenBook("11", "111");
            Host.Tap(Pages + "111/Content/StartBtn");
            // NewGameBtn is tapped only if it appears within 3 seconds, so the helper works
            // whether or not a saved line exists.
            if (Host.RunUntil(() => Find(Start + "NewGameBtn") != null, 3)) Host.Tap(Start + "NewGameBtn");
            UntilLine("The desert wind carries the scent of jasmine.");
            GoHome();
        }
        ReadPrologue();
        // Each cached file has a meta text file holding its update time; after the first read, the
        // desert background's meta is kept for comparison.
        var updatedAt = File.ReadAllText(Bg("meta/bg_desert_jpg.txt"));
        var other = new Texture2D(2, 2).EncodeToPNG();

        // A missing file is fetched again. A file whose meta is missing is fetched again and gets
        // a new meta. A file whose meta is intact keeps even replaced bytes, here the 2x2 PNG.
        File.Delete(Bg("bg_desert.jpg"));
        File.WriteAllBytes(Bg("bg_palace.jpg"), other);
        File.Delete(Bg("meta/bg_palace_jpg.txt"));
        File.WriteAllBytes(Pt("pt_karim.png"), other);
        ReadPrologue();
        Assert.True(File.Exists(Bg("bg_desert.jpg")));
        Assert.NotEqual(other, File.ReadAllBytes(Bg("bg_palace.jpg")));
        // The test expects the palace background's new meta to hold the same update time as the
        // desert one.
        Assert.Equal(updatedAt, File.ReadAllText(Bg("meta/bg_palace_jpg.txt")));
        Assert.Equal(other, File.ReadAllBytes(Pt("pt_karim.png")));

        // A meta time older than the server's marks the image as stale, so it is fetched again and
        // its meta rewritten.
        File.WriteAllText(Pt("meta/pt_karim_png.txt"), "2000-01-01 00:00:00");
        ReadPrologue();
        Assert.NotEqual(other, File.ReadAllBytes(Pt("pt_karim.png")));
        Assert.Equal(updatedAt, File.ReadAllText(Pt("meta/pt_karim_png.txt")));
    }
}
