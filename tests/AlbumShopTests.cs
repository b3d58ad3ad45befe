/*
 * Drives the album, shop, sub shop and age check by tapping and typing at hierarchy paths, then
 * checks shown texts, sprite and texture names, and the test server's player and order records.
 * Each test begins with Home. Server-side data (Player, Data) is changed before the screen that
 * reads it is opened, or the app is restarted. StoreStandIn.Pays decides whether the store accepts
 * a purchase. Setting GameData.Age_Check to "true" skips the age check that the first shop visit
 * otherwise raises.
 */
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The album, the shop, the sub shop and the age check, and the rules they rest on.</summary>
public class AlbumShopTests : AppTest
{
    const string Age = "SubCanvas/AgeVerification/Window";
    const string Popup = "MessageCanvas/Popup/Window";
    const string Karim = "SubCanvas/Album/CharacterView/Content/karim";

    /// <summary>The home page built to its end, so that no home request is still on its way.</summary>
    void Home()
    {
        BootHome();
        UntilShown("MainCanvas/MyPage/Main/MainScrollView/MainContent/AppVerText");
    }

    static void OpenBook12() => Host.Tap("MainCanvas/MyPage/Main/MainScrollView/MainContent/Moonlit Oasis/BookContent/12");

    /// <summary>
    /// Waits only for the first card of the chosen tab (honey_stone_20 or honey_ticket_1); the age
    /// check window may still be open over the shop, as the shop and age tests expect.
    /// </summary>
    static void OpenShop(bool stones = true)
    {
        Host.Tap("MainCanvas/MyPage/Header/" + (stones ? "StoneBtn" : "TicketBtn"));
        UntilShown("MainCanvas/Shop/" + (stones ? "HoneyStoneShop" : "TicketShop") + "/Content/" + (stones ? "honey_stone_20" : "honey_ticket_1"));
    }

    /// <summary>
    /// The date is typed as eight digits, year, month and day (19900101), then confirmed; both an
    /// accepted and a refused date end in the message popup, which is what this waits for.
    /// </summary>
    static void EnterBirthDate(string date)
    {
        Host.Type(Age + "/InputField", date);
        Host.Tap(Age + "/OkBtn");
        UntilShown("MessageCanvas/Popup");
    }

    static string Tile(string character, string id) => $"SubCanvas/Album/CharacterView/Content/{character}/FrameImg/AlbumScrollView/Content/{id}";

    [Fact]
    public void AlbumShowsCharactersZoomsAStillAndJumpsToALockedChapter()
    {
        // Owning a_121 and having finished chapter 121 are set on the server-side player before
        // the book opens, so the album reads them: a_121 shows as opened, while a_122 stays locked
        // but belongs to chapter 122, which finishing 121 makes readable.
        Home();
        Player.Albums.Add("a_121");
        Player.Finished.Add("121");
        OpenBook12();
        UntilShown("SubCanvas/BookChoice/BookChoicePopups/ChapterView/Content/121");
        Host.Tap("SubCanvas/BookChoice/BookChoicePopups/AlbumBtn");
        UntilShown(Karim + "/CharacterDiscri/Thum");

        Assert.Equal("Karim", TextOf(Karim + "/CharacterDiscri/CharacterNameText"));
        // The birthday is shown as month / day.
        Assert.Equal("3 / 14", TextOf(Karim + "/CharacterDiscri/DiscriptionBox/BarthDay/Text"));
        Assert.Equal(4, Find(Karim + "/CharacterDiscri/Thum").GetComponent<RawImage>().texture.width);
        Assert.Equal("Zahir", TextOf("SubCanvas/Album/CharacterView/Content/zahir/CharacterDiscri/CharacterNameText"));
        Assert.Equal("album_mark_on", Find("SubCanvas/Album/MarkArea/0").GetComponent<Image>().sprite.name);

        // The opened still zooms; a locked one whose chapter can be read offers the jump to that chapter's book page.
        var still = Find(Tile("karim", "a_121") + "/AlbumThum").GetComponent<RawImage>().texture;
        Host.Tap(Tile("karim", "a_121") + "/AlbumThum");
        UntilShown("SubCanvas/Album/ZoomStill");
        Assert.Same(still, Find("SubCanvas/Album/ZoomStill/Frame/Still").GetComponent<RawImage>().texture);
        Host.Tap("SubCanvas/Album/ZoomStill/CloseBtn");

        Assert.Equal("album_still_lock", Find(Tile("zahir", "a_122") + "/AlbumThum").GetComponent<RawImage>().texture.name);
        Host.Tap(Tile("zahir", "a_122") + "/AlbumThum");
        UntilShown("MessageCanvas/Popup");
        Assert.StartsWith("This still is in a chapter you have not read yet.", TextOf(Popup + "/DescriText"));
        Host.Tap(Popup + "/Btns/Btn");
        // The jump opens a second BookChoice under SubCanvas, above the one the album came from,
        // so the test waits for two and then works on the last one.
        Until(() => Find("MessageCanvas/Popup") == null && Find("SubCanvas").transform.Cast<Transform>().Count(t => t.name == "BookChoice") == 2);
        Assert.Equal("12", BookChoiceCtr.Book_id);
        var jumped = Find("SubCanvas").transform.Cast<Transform>().Last(t => t.name == "BookChoice");
        // Waits for the jumped page to list chapter 122 and for the connecting indicator to go,
        // then expects its page marker on index 1, the second chapter.
        Until(() => jumped.Find("BookChoicePopups/ChapterView/Content/122") && Find("ConnectingCanvas/Createing") == null);
        Assert.Equal("mark_on", jumped.Find("BookChoicePopups/Marks/1").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void AlbumShowsACharacterWithNoBadgeAndNoChapters()
    {
        Home();
        // The first entry under the albums key "2" loses its badge file name and its chapter list
        // before the album loads it; the test only needs the page to build with no error logged.
        var leo = Data["albums"]["2"][0];
        leo["character_badge_file_name"] = null;
        leo["chapters"] = new JsonArray();
        Host.Tap("MainCanvas/MyPage/Main/MainScrollView/MainContent/Backstage Hearts/BookContent/22");
        UntilShown("SubCanvas/BookChoice/BookChoicePopups/ChapterView/Content/221");
        Host.Tap("SubCanvas/BookChoice/BookChoicePopups/AlbumBtn");
        UntilShown("SubCanvas/Album/MarkArea/0");
        Assert.Equal("Leo", TextOf("SubCanvas/Album/CharacterView/Content/leo/CharacterDiscri/CharacterNameText"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void AlbumReplaysAnOpenedExtraScenarioThenGoesHome()
    {
        Home();
        Player.Albums.Add("a_129");
        // Every replay shows every line, each tapped on once it is shown whole, then goes home.
        for (int replay = 0; replay < 2; replay++)
        {
            OpenBook12();
            UntilShown("SubCanvas/BookChoice/BookChoicePopups/ChapterView/Content/121");
            Host.Tap("SubCanvas/BookChoice/BookChoicePopups/AlbumBtn");
            UntilShown(Tile("karim", "a_129") + "/ReadBtn");
            Host.Tap(Tile("karim", "a_129") + "/ReadBtn");
            ReadLine("I was nine years old when a traveller found me crying here.");
            ReadLine("A small hand held out a jasmine flower.");
            UntilShown("MainCanvas/MyPage/Main/MainScrollView/MainContent/AppVerText", 20);
        }
        // The album extra scenario flag is expected to be cleared once the replay has gone home.
        Assert.False(NovelDataManager.AlbumExScenario);
        Assert.Empty(Errors);
    }

    /// <summary>Runs until the reading page shows the line whole, then taps on.</summary>
    static void ReadLine(string text)
    {
        Until(() => Find("MainCanvas/NovelPage/TextBox/SelifTextBox/Image/Text")?.GetComponent<Text>().text == text, 20);
        Host.RunFor(0.1);
        Host.Tap("MainCanvas/NovelPage/NextActionArea");
    }

    [Fact]
    public void ShopShowsPacksAndBalancesAndBuysOnlyWhenTheStorePays()
    {
        Home();
        OpenShop();
        // The first shop visit raises the age check over the shop, because Age_Check is not set
        // yet.
        UntilShown(Age);
        EnterBirthDate("19900101");
        Host.Tap(Popup + "/Btns/Btn");
        // Starting balances on the test server are 30 stones and 2 tickets.
        Assert.Equal("30", TextOf("MainCanvas/Shop/Header/StoneBox/Text"));
        Assert.Equal("¥240", TextOf("MainCanvas/Shop/HoneyStoneShop/Content/honey_stone_40/PriceBtn/PriceText"));
        Host.Tap("MainCanvas/Shop/Category/TicketBtn");
        Assert.Equal("×3", TextOf("MainCanvas/Shop/TicketShop/Content/honey_ticket_3/DiscriBox/Marks/ValueText"));
        Assert.Equal("2", TextOf("MainCanvas/Shop/Header/TicketBox/Text"));
        Host.Tap("MainCanvas/Shop/Category/StoneBtn");

        // Unpaid: the server order is made, the store declines, nothing is credited.
        Host.Tap("MainCanvas/Shop/HoneyStoneShop/Content/honey_stone_40/PriceBtn");
        // With StoreStandIn.Pays still false, order ord1 exists on the server but is never
        // credited; one second of run time gives a late credit or reward popup the chance to
        // appear.
        Until(() => Server.Orders.Count == 1);
        Host.RunFor(1);
        Assert.False(Server.Orders["ord1"].Credited);
        Assert.Equal(30, Player.Stones);
        Assert.Null(Find("SubCanvas/StoneGet"));

        // The second order is ord2; paid, it is credited with a store purchase id beginning
        // "GPA.", and 30 + 40 gives 70 stones.
        StoreStandIn.Pays = true;
        Host.Tap("MainCanvas/Shop/HoneyStoneShop/Content/honey_stone_40/PriceBtn");
        UntilShown("SubCanvas/StoneGet");
        var order = Server.Orders["ord2"];
        Assert.True(order.Credited);
        Assert.StartsWith("GPA.", order.PurchaseItemId);
        Assert.Equal(70, Player.Stones);
        Assert.Equal("Honey Stones×40", TextOf("SubCanvas/StoneGet/Window/GetText"));
        Host.Tap("SubCanvas/StoneGet/ReceiveBtn");
        // Receiving first updates the popup's own balance to 70; then the popup closes and the
        // shop header shows 70.
        Until(() => TextOf("SubCanvas/StoneGet/Window/MyStone/Text") == "70");
        Until(() => Find("SubCanvas/StoneGet") == null && TextOf("MainCanvas/Shop/Header/StoneBox/Text") == "70");
    }

    [Fact]
    public void SubShopShowsThePackBuysItOpensTheShopAndCloses()
    {
        Home();
        Player.Tickets = 0;
        Restart();
        WaitHome();
        UntilShown("MainCanvas/MyPage/Main/MainScrollView/MainContent/AppVerText");
        GameData.Age_Check = "true";
        OpenShop();
        Host.Tap("MainCanvas/Shop/Header/CloseBtn");
        UntilShown("MainCanvas/MyPage/Main/MainScrollView/MainContent/AppVerText");
        OpenBook12();
        const string Start = "SubCanvas/BookChoice/BookChoicePopups/ChapterView/Content/121/Content/StartBtn";
        UntilShown(Start);
        Host.Tap("SubCanvas/BookChoice/BookChoicePopups/ReadPrologueToggle");
        Host.Tap(Start);
        UntilShown("SubCanvas/SubShop/Window/TicketContent");
        Assert.Equal("1 Ticket", TextOf("SubCanvas/SubShop/Window/TicketContent/DiscriBox/ItemName"));
        Assert.Equal("¥100", TextOf("SubCanvas/SubShop/Window/TicketContent/PurcahseBtn/Text"));
        Assert.Equal("0", TextOf("SubCanvas/SubShop/Window/TicketShop/Text"));
        Assert.Null(Find("SubCanvas/SubShop/Window/StoneContent"));

        // The stone shop was open last; the ticket shop button still opens the full shop on the ticket tab, in place
        // of the sub shop. Closing removes it.
        Host.Tap("SubCanvas/SubShop/Window/TicketShop");
        UntilShown("SubCanvas/Shop/TicketShop/Content/honey_ticket_1");
        Assert.Null(Find("SubCanvas/SubShop"));
        Host.Tap("SubCanvas/Shop/Header/CloseBtn");
        Until(() => Find("SubCanvas/Shop") == null);

        Host.Tap(Start);
        UntilShown("SubCanvas/SubShop/Window/TicketContent");
        StoreStandIn.Pays = true;
        Host.Tap("SubCanvas/SubShop/Window/TicketContent/PurcahseBtn");
        UntilShown("SubCanvas/TicketGet");
        Assert.Equal("Tickets×1", TextOf("SubCanvas/TicketGet/Window/GetText"));
        Assert.Equal(1, Player.Tickets);
        Host.Tap("SubCanvas/TicketGet/ReceiveBtn");
        Until(() => Find("SubCanvas/TicketGet") == null && Find("SubCanvas/SubShop") == null);
        Until(() => TextOf("MainCanvas/MyPage/Header/TicketBtn/Text") == "1");
    }

    [Fact]
    public void AgeCheckCancelGoesHomeBadDateSaysSoGoodDateSavesTheLimit()
    {
        Home();
        OpenShop();
        UntilShown(Age);
        Host.Tap(Age + "/CancelBtn");
        Until(() => Find("MainCanvas/MyPage") != null && Find("MainCanvas/Shop") == null && Find(Age) == null);

        OpenShop();
        UntilShown(Age);
        // A four-digit entry is not a full date, so it is refused and Age_Check is saved as
        // "false".
        EnterBirthDate("1990");
        Assert.Equal("正しい誕生日を入力してください", TextOf(Popup + "/DescriText"));
        Host.Tap(Popup + "/Btns/Btn");
        Assert.Equal("false", PlayerPrefs.GetString("Age_Check"));

        // A birth date 30 years back falls in the unrestricted band; the window closes by itself
        // and "true" is saved in PlayerPrefs.
        EnterBirthDate((DateTime.Now.Year - 30) + "0101");
        Assert.StartsWith("お客様の課金制限はございません。", TextOf(Popup + "/DescriText"));
        Until(() => Find(Age) == null);
        Assert.Equal("true", PlayerPrefs.GetString("Age_Check"));

        // After a restart, the saved flag keeps the age check from opening; one second gives it
        // time to appear if it were going to.
        Restart();
        WaitHome();
        UntilShown("MainCanvas/MyPage/Main/MainScrollView/MainContent/AppVerText");
        OpenShop();
        Host.RunFor(1);
        Assert.Null(Find(Age));
    }

    [Theory]
    [InlineData(10, "お客様の課金制限は月5,000円までとなります。")]
    [InlineData(16, "お客様の課金制限は月20,000円までとなります。")]
    [InlineData(75, "正しい誕生日を入力してください")]
    public void AgeBandsGiveTheirMonthlyLimit(int age, string says)
    {
        Home();
        // Opens the age check directly through SubCanvasCtr, without going through the shop.
        Find("SubCanvas").GetComponent<SubCanvasCtr>().CallSubCanvasPrefab(SubCanvasCtr.SubPopup.AgeVerification);
        // Each birth date is 31 December of the year that is age years back, so before that day of
        // the current year the full age is one less: the 10 case is 9, the 16 case 15. A date 75
        // years back is expected to be refused like a malformed one.
        EnterBirthDate((DateTime.Now.Year - age) + "1231");
        Assert.StartsWith(says, TextOf(Popup + "/DescriText"));
        // Both limited bands also count as passed and store "true"; only a refused date stores
        // "false".
        Assert.Equal(says.StartsWith("お客様") ? "true" : "false", GameData.Age_Check);
    }

    [Fact]
    public void ShopShowsOnlyGooglePlayPacks()
    {
        Home();
        OpenShop();
        // Reads the item list straight from the test server with the app's own access token, to
        // compare it with what the shop built.
        var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{Server.Port}/v1.1/items");
        request.Headers.Add("Authorization", "Bearer " + GameData.Access_Token);
        var listed = JsonNode.Parse(new HttpClient().Send(request).Content.ReadAsStream());
        foreach (var (kind, content) in new[] { ("honey_stones", "HoneyStoneShop"), ("honey_tickets", "TicketShop") })
        {
            // Only google_play entries are kept, and the card names must equal their product ids
            // in the same order.
            var ids = listed["data"]["items"][kind].AsArray().Where(p => (string)p["store"] == "google_play").Select(p => (string)p["product_id"]);
            var cards = Find("MainCanvas/Shop").transform.Find(content + "/Content");
            Assert.Equal(ids, Enumerable.Range(0, cards.childCount).Select(i => cards.GetChild(i).name));
        }
    }

    [Theory]
    [InlineData("honey_stone_100", "Honey Stones×100", 100, 0)]
    [InlineData("honey_ticket_3", "Tickets×3", 0, 3)]
    public void EachProductGivesItsReward(string product, string says, int stones, int tickets)
    {
        Home();
        GameData.Age_Check = "true";
        bool stone = product.StartsWith("honey_stone");
        OpenShop(stone);
        StoreStandIn.Pays = true;
        Host.Tap($"MainCanvas/Shop/{(stone ? "HoneyStoneShop" : "TicketShop")}/Content/{product}/PriceBtn");
        var popup = stone ? "StoneGet" : "TicketGet";
        UntilShown("SubCanvas/" + popup);
        // Another 0.3 seconds gives a duplicate reward popup the chance to appear; exactly one
        // must exist.
        Host.RunFor(0.3);
        Assert.Single(Find("SubCanvas").transform.Cast<Transform>(), t => t.name == popup);
        Assert.Equal(says, TextOf("SubCanvas/" + popup + "/Window/GetText"));
        // The base of 30 stones and 2 tickets plus the pack: honey_stone_100 gives (130, 2), and
        // honey_ticket_3 gives (30, 5).
        Assert.Equal((30 + stones, 2 + tickets), (Player.Stones, Player.Tickets));
    }

    [Fact]
    public void AnOrderForAProductTheStoreDoesNotKnowBuysNothing()
    {
        Home();
        GameData.Age_Check = "true";
        OpenShop();
        StoreStandIn.Pays = true;
        // honey_stone_pass is listed in the shop, yet even with Pays true its order ord1 is made
        // and never credited.
        Host.Tap("MainCanvas/Shop/HoneyStoneShop/Content/honey_stone_pass/PriceBtn");
        Until(() => Server.Orders.Count == 1);
        Host.RunFor(1);
        Assert.Equal("honey_stone_pass", Server.Orders["ord1"].ProductId);
        Assert.False(Server.Orders["ord1"].Credited);
        Assert.Equal(30, Player.Stones);
        Assert.Null(Find("SubCanvas/StoneGet"));
    }
}
