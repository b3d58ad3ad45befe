// Stand-in for the game's server: the JSON API under /v1.1/ that ServerRequestCtr calls, and the image files that
// TextureRequestCtr downloads (blank PNG placeholders under /files/). Users and everything they do are kept in memory;
// books, chapters, scripts, items, presents, news, help, albums and labels come from data.json beside the assembly.
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace GameServer;

public record HeroName(string LastName, string FirstName);

public class User
{
    public string Id, Token, Locale;
    public int Stones, Tickets;
    public Dictionary<string, int> Lines = new();                     // chapter id → saved line
    public HashSet<string> Finished = new();                          // chapters finished at least once
    public Dictionary<string, HashSet<string>> Choices = new();        // chapter id → choice ids made
    public Dictionary<string, HeroName> Names = new();                // title id → hero names
    public HashSet<string> Albums = new();                            // opened album entries (collectionId)
    public Dictionary<string, long> Presents = new();                 // unclaimed present id → available till (unix s)
    public HashSet<string> PresentsClaimed = new();
    public HashSet<string> PostsRead = new();
}

public class Order
{
    public string Id, Token, ProductId, PurchaseItemId, PurchaseToken;
    public bool Credited;
}

public class ApiError(int code, string message) : Exception(message)
{
    public int Code = code;
}

public class StandIn : IDisposable
{
    public const string AppVersion = "1.0.0";
    public readonly int Port;
    public string ForceUpdateVersion;
    public bool Maintenance;
    public double DelaySeconds;
    public readonly Dictionary<string, User> Users = new();           // by access token
    public readonly Dictionary<string, Order> Orders = new();         // by order id
    public string StateFile;                                          // --state: users and orders kept there between starts

    readonly JsonObject data;
    readonly Dictionary<string, JsonObject> titles, books, chapters, presents, posts, products = new(), entries = new();
    readonly Dictionary<string, JsonObject> bookOf = new();           // chapter id → book listing it
    readonly Dictionary<string, string> choices = new();              // choice id → chapter id
    readonly HashSet<string> files = new();
    readonly HttpListener listener = new();
    int userCount, orderCount;

    static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAYAAACp8Z5+AAAAD0lEQVR42mP4jwYYSBcAAHg8P8HhlZXvAAAAAElFTkSuQmCC");
    record State(List<User> Users, List<Order> Orders);
    static readonly JsonSerializerOptions StateJson = new() { IncludeFields = true };
    static readonly JsonSerializerOptions JsonOut = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public StandIn(int port, string forceUpdateVersion = null, bool maintenance = false, double delaySeconds = 0)
    {
        Port = port;
        ForceUpdateVersion = forceUpdateVersion ?? AppVersion;
        Maintenance = maintenance;
        DelaySeconds = delaySeconds;
        var dir = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
        data = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "data.json"))).AsObject();
        titles = ById(data["titles"]);
        books = ById(data["books"]);
        chapters = ById(data["chapters"]);
        presents = ById(data["presents"]);
        posts = ById(data["posts"]);
        foreach (var b in books.Values)
            foreach (var c in b["chapters"].AsArray()) bookOf[(string)c] = b;
        foreach (var c in chapters.Values)
            foreach (var l in c["script"].AsArray())
                foreach (var ch in l["choices"]?.AsArray() ?? []) choices[(string)ch["id"]] = (string)c["id"];
        foreach (var kind in new[] { "honey_stones", "honey_tickets" })
            foreach (var p in data["items"][kind].AsArray()) products[(string)p["product_id"]] = p.AsObject();
        foreach (var t in data["albums"].AsObject())
            foreach (var character in t.Value.AsArray())
                foreach (var e in character["chapters"].AsArray()) entries[(string)e["collectionId"]] = e.AsObject();
        CollectFiles(data);
    }

    static Dictionary<string, JsonObject> ById(JsonNode list) => list.AsArray().ToDictionary(n => (string)n["id"], n => n.AsObject());

    // Every image name the data hands out (a string ending in .png or .jpg) is served under /files/.
    void CollectFiles(JsonNode n)
    {
        if (n is JsonObject o) foreach (var kv in o) CollectFiles(kv.Value);
        else if (n is JsonArray a) foreach (var v in a) CollectFiles(v);
        else if (n is JsonValue v && v.TryGetValue(out string s) && (s.EndsWith(".png") || s.EndsWith(".jpg"))) files.Add(s);
    }

    public void Start()
    {
        if (StateFile != null && File.Exists(StateFile))
        {
            var saved = JsonSerializer.Deserialize<State>(File.ReadAllText(StateFile), StateJson);
            foreach (var u in saved.Users) Users[u.Token] = u;
            foreach (var o in saved.Orders) Orders[o.Id] = o;
            (userCount, orderCount) = (Users.Count, Orders.Count);
        }
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        listener.Start();
        Task.Run(Loop);
    }

    public void Dispose()
    {
        if (listener.IsListening) listener.Stop();
        listener.Close();
    }

    async Task Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext c;
            try { c = await listener.GetContextAsync(); } catch { return; }
            _ = Task.Run(() => Handle(c));
        }
    }

    async Task Handle(HttpListenerContext c)
    {
        var req = c.Request;
        var path = req.Url.AbsolutePath;
        int code = 200;
        string type = "application/json; charset=utf-8";
        byte[] body;
        try
        {
            if (path.StartsWith("/files/"))
            {
                if (!files.Contains(Uri.UnescapeDataString(path[7..]))) throw new ApiError(404, "no such file");
                body = Png;
                type = "image/png";
            }
            else
            {
                if (DelaySeconds > 0) await Task.Delay(TimeSpan.FromSeconds(DelaySeconds));
                JsonNode answer;
                if (Maintenance)
                    answer = new JsonObject { ["meta"] = new JsonObject { ["status"] = "maintenance", ["message"] = "The server is under maintenance." } };
                else if (!path.StartsWith("/v1.1/")) throw new ApiError(404, "unknown path " + path);
                else
                {
                    var form = req.HttpMethod == "POST" ? HttpUtility.ParseQueryString(new StreamReader(req.InputStream).ReadToEnd()) : new NameValueCollection();
                    var token = req.Headers["Authorization"]?.Split(' ', StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? "";
                    var host = $"{req.Url.Scheme}://{req.Headers["Host"] ?? req.Url.Authority}";
                    lock (this)
                    {
                        answer = Route(req.HttpMethod, path[6..].Trim('/').Split('/'), form, token, host);
                        if (StateFile != null && req.HttpMethod == "POST")
                            File.WriteAllText(StateFile, JsonSerializer.Serialize(new State([.. Users.Values], [.. Orders.Values]), StateJson));
                    }
                }
                body = Encoding.UTF8.GetBytes(answer.ToJsonString(JsonOut));
            }
        }
        catch (Exception e)
        {
            code = e is ApiError a ? a.Code : e is JsonException ? 400 : 500;
            body = Encoding.UTF8.GetBytes(new JsonObject { ["error"] = new JsonObject { ["message"] = e.Message } }.ToJsonString(JsonOut));
        }
        try
        {
            c.Response.StatusCode = code;
            c.Response.ContentType = type;
            c.Response.ContentLength64 = body.Length;
            await c.Response.OutputStream.WriteAsync(body);
            c.Response.Close();
        }
        catch (Exception) { } // the client went away (time-out) or the server stopped
    }

    JsonNode Route(string m, string[] p, NameValueCollection f, string token, string host)
    {
        switch (m, p)
        {
            case ("POST", ["users"]): return SignUp(f);
            case ("GET", ["ui_words"]): return Data(Labels(Users.GetValueOrDefault(token)?.Locale));
        }
        var u = Users.GetValueOrDefault(token) ?? throw new ApiError(401, "unknown access token");
        switch (m, p)
        {
            case ("POST", ["users", "self", "login"]):
                return Data(new JsonObject { ["app"] = new JsonObject { ["force_update_version"] = ForceUpdateVersion }, ["user"] = UserJson(u) });
            case ("POST", ["users", "self"]):
                u.Locale = Required(f, "locale");
                return Data(new JsonObject { ["user"] = UserJson(u) });
            case ("GET", ["users", "self", "items"]):
                return Data(new JsonObject { ["user"] = UserJson(u) });
            case ("POST", ["users", "self", "items", var kind]):
                Spend(u, kind, Int(f, "count"));
                return Data(new JsonObject { ["user"] = UserJson(u) });
            case ("GET", ["home"]):
                return Data(Home(host));
            case ("POST", ["users", "self", "books", "status"]):
                var ids = JsonNode.Parse(Required(f, "book_ids")) as JsonArray ?? throw new ApiError(400, "book_ids is not a JSON array");
                return Data(new JsonObject { ["books"] = new JsonArray(ids.Select(i => (JsonNode)new JsonObject
                    { ["id"] = (string)i, ["progress"] = Progress(u, Find(books, (string)i, "book")) }).ToArray()) });
            case ("GET", ["books", var id]):
                return Data(new JsonObject { ["book"] = Book(u, Find(books, id, "book"), host) });
            case ("GET", ["chapters", var id, "resources"]):
                return Data(Resources(Find(chapters, id, "chapter"), host));
            case ("GET", ["chapters", var id, "script"]):
                return Data(Script(Find(chapters, id, "chapter")));
            case ("GET", ["users", "self", "chapters", var id, "choices"]):
                Find(chapters, id, "chapter");
                return Data(new JsonArray(u.Choices.GetValueOrDefault(id, []).Select(c => (JsonNode)new JsonObject { ["id"] = c }).ToArray()));
            case ("POST", ["users", "self", "chapters", var id]):
                return Data(SaveChapter(u, Find(chapters, id, "chapter"), f));
            case ("POST", ["users", "self", "albums", var id]):
                Find(entries, id, "album entry");
                u.Albums.Add(id);
                return Data(new JsonObject { ["id"] = id, ["opened"] = true });
            case ("POST", ["users", "self", "titles", var id]):
                Find(titles, id, "title");
                u.Names[id] = new HeroName(Required(f, "last_name"), Required(f, "first_name"));
                return Data(new JsonObject { ["id"] = id, ["setting"] = Setting(u, id) });
            case ("GET", ["titles", var id, "books", "primaries"]):
                Find(titles, id, "title");
                return Data(new JsonArray(books.Values.Where(b => (string)b["title_id"] == id && !Bool(b, "prologue") && !Bool(b, "comingSoon"))
                    .Select(b => (JsonNode)new JsonObject
                    {
                        ["id"] = (string)b["id"], ["character_name"] = (string)b["character_name"], ["character_description"] = (string)b["character_description"],
                        ["cover_id"] = (string)b["character_cover_id"], ["cover_url"] = Url(host, (string)b["character_cover_id"])
                    }).ToArray()));
            case ("GET", ["titles", var id, "albums"]):
                Find(titles, id, "title");
                return Data(new JsonObject { ["characters"] = Album(u, id, host) });
            case ("GET", ["items"]):
                return Data(new JsonObject { ["items"] = new JsonObject { ["honey_stones"] = Packs("honey_stones"), ["honey_tickets"] = Packs("honey_tickets") } });
            case ("POST", ["orders"]):
                var pid = Required(f, "product_id");
                Find(products, pid, "product");
                var o = new Order { Id = "ord" + ++orderCount, Token = u.Token, ProductId = pid };
                Orders[o.Id] = o;
                return new JsonObject { ["order_id"] = o.Id, ["data"] = new JsonObject { ["order_id"] = o.Id, ["product_id"] = pid } };
            case ("POST", ["orders", var id]):
                return Data(Credit(u, id, f));
            case ("GET", ["users", "self", "presents"]):
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                return Data(new JsonObject { ["presents"] = new JsonArray(u.Presents.Where(kv => kv.Value > now).Select(kv => (JsonNode)new JsonObject
                {
                    ["id"] = kv.Key, ["name"] = (string)presents[kv.Key]["name"], ["description"] = (string)presents[kv.Key]["description"],
                    ["present_type"] = (string)presents[kv.Key]["present_type"], ["count"] = (int)presents[kv.Key]["count"],
                    ["time_now"] = now.ToString(), ["available_till"] = kv.Value.ToString()
                }).ToArray()) });
            case ("POST", ["users", "self", "presents"]):
                var open = u.Presents.Where(kv => kv.Value > DateTimeOffset.UtcNow.ToUnixTimeSeconds()).Select(kv => kv.Key).ToList();
                foreach (var pr in open) Claim(u, pr);
                return Data(new JsonObject { ["claimed"] = new JsonArray(open.Select(i => (JsonNode)i).ToArray()), ["user"] = UserJson(u) });
            case ("POST", ["users", "self", "presents", var id]):
                Claim(u, id);
                return Data(new JsonObject { ["claimed"] = new JsonArray(id), ["user"] = UserJson(u) });
            case ("GET", ["posts"]):
                return Data(new JsonObject { ["posts"] = new JsonArray(posts.Values.Select(n => (JsonNode)new JsonObject
                {
                    ["id"] = (string)n["id"], ["name"] = (string)n["name"], ["description"] = (string)n["description"],
                    ["available_on_time"] = (string)n["available_on_time"], ["is_read"] = u.PostsRead.Contains((string)n["id"]),
                    ["read"] = u.PostsRead.Contains((string)n["id"])
                }).ToArray()) });
            case ("POST", ["users", "self", "posts", var id]):
                Find(posts, id, "post");
                u.PostsRead.Add(id);
                return Data(new JsonObject { ["id"] = id, ["is_read"] = true });
            case ("GET", ["supports"]):
                return Data(new JsonObject { ["supports"] = data["supports"].DeepClone() });
        }
        throw new ApiError(404, $"unknown API {m} /{string.Join('/', p)}");
    }

    JsonNode SignUp(NameValueCollection f)
    {
        if (!data["app_tokens"].AsArray().Any(t => (string)t == f["app_access_token"])) throw new ApiError(401, "unknown app access token");
        var start = data["start"];
        var u = new User
        {
            Id = (++userCount).ToString(), Token = Guid.NewGuid().ToString("N"), Locale = f["locale"] ?? "en",
            Stones = (int)start["honey_stone"], Tickets = (int)start["ticket"]
        };
        // A present lasts through the end (UTC) of the day `days` days after sign-up.
        var today = new DateTimeOffset(DateTime.UtcNow.Date, TimeSpan.Zero).ToUnixTimeSeconds();
        foreach (var id in start["presents"].AsArray()) u.Presents[(string)id] = today + ((int)presents[(string)id]["days"] + 1) * 86400L;
        Users[u.Token] = u;
        return Data(new JsonObject { ["id"] = u.Id, ["access_token"] = u.Token, ["user"] = UserJson(u) });
    }

    JsonObject Labels(string locale)
    {
        var labels = data["labels"].AsObject();
        var result = labels["en"].DeepClone().AsObject();
        if (locale != null && labels[locale] is JsonObject own)
            foreach (var kv in own) result[kv.Key] = kv.Value.DeepClone();
        return result;
    }

    static JsonObject UserJson(User u) => new()
    {
        ["id"] = u.Id, ["locale"] = u.Locale,
        ["honey_stone"] = new JsonObject { ["total_count"] = u.Stones }, ["ticket"] = new JsonObject { ["total_count"] = u.Tickets }
    };

    static void Spend(User u, string kind, int count)
    {
        if (count <= 0) throw new ApiError(400, "count must be positive");
        if (kind == "honey_stone")
        {
            if (count > u.Stones) throw new ApiError(400, $"not enough honey stones: {u.Stones} held, {count} asked");
            u.Stones -= count;
        }
        else if (kind == "ticket")
        {
            if (count > u.Tickets) throw new ApiError(400, $"not enough tickets: {u.Tickets} held, {count} asked");
            u.Tickets -= count;
        }
        else throw new ApiError(404, "unknown item " + kind);
    }

    JsonObject Home(string host)
    {
        var features = new JsonArray(data["features"].AsArray().Select(x => (JsonNode)new JsonObject
            { ["cover_id"] = (string)x["cover_id"], ["cover_url"] = Url(host, (string)x["cover_id"]), ["link"] = (string)x["link"] }).ToArray());
        var categories = new JsonArray(data["categories"].AsArray().Select(cat => (JsonNode)new JsonObject
        {
            ["category_title"] = (string)cat["category_title"],
            ["books"] = new JsonArray(cat["books"].AsArray().Select(i => books[(string)i]).Select(b => (JsonNode)new JsonObject
            {
                ["id"] = (string)b["id"], ["title_name"] = (string)titles[(string)b["title_id"]]["name"], ["name"] = (string)b["name"],
                ["cover_id"] = (string)b["cover_id"], ["cover_url"] = Url(host, (string)b["cover_id"]), ["comingSoon"] = Bool(b, "comingSoon"),
                ["is_recent_added"] = Bool(b, "is_recent_added"), ["prologue"] = Bool(b, "prologue")
            }).ToArray())
        }).ToArray());
        return new JsonObject { ["features"] = features, ["categories"] = categories };
    }

    static List<string> ChapterIds(JsonObject book) => book["chapters"].AsArray().Select(c => (string)c).ToList();

    static double Progress(User u, JsonObject book)
    {
        var ids = ChapterIds(book);
        return ids.Count == 0 ? 0 : (double)ids.Count(u.Finished.Contains) / ids.Count;
    }

    JsonObject Setting(User u, string titleId)
    {
        var n = u.Names.GetValueOrDefault(titleId);
        return new JsonObject { ["first_name"] = n?.FirstName ?? "", ["last_name"] = n?.LastName ?? "" };
    }

    JsonObject Book(User u, JsonObject b, string host)
    {
        var t = titles[(string)b["title_id"]];
        var prologue = ChapterIds(books[(string)t["prologue_book_id"]]);
        return new JsonObject
        {
            ["id"] = (string)b["id"], ["name"] = (string)b["name"],
            ["main_image_id"] = (string)b["main_image_id"], ["main_image_url"] = Url(host, (string)b["main_image_id"]),
            ["chapters"] = new JsonArray(ChapterIds(b).Select(id => (JsonNode)new JsonObject
            {
                ["id"] = id, ["title_name"] = (string)t["name"], ["name"] = (string)chapters[id]["name"], ["description"] = (string)chapters[id]["description"],
                ["comingSoon"] = Bool(chapters[id], "comingSoon"), ["finish_even_once"] = u.Finished.Contains(id), ["line_number"] = u.Lines.GetValueOrDefault(id)
            }).ToArray()),
            ["title"] = new JsonObject
            {
                ["id"] = (string)t["id"], ["name"] = (string)t["name"], ["read_prologue"] = prologue.Count > 0 && prologue.All(u.Finished.Contains),
                ["prologue_book_id"] = (string)t["prologue_book_id"], ["default_first_name"] = (string)t["default_first_name"],
                ["default_last_name"] = (string)t["default_last_name"], ["setting"] = Setting(u, (string)t["id"])
            }
        };
    }

    // The script as the reader takes it: every key present on every line. In the data file a line names only what it
    // sets; a line without "background" or "portrait" keeps the one of the line before it ("portrait": null clears it).
    static JsonArray Script(JsonObject chapter)
    {
        var lines = new JsonArray();
        string background = null, portrait = null;
        foreach (var node in chapter["script"].AsArray())
        {
            var l = node.AsObject();
            if (l.ContainsKey("background")) background = (string)l["background"];
            if (l.ContainsKey("portrait")) portrait = (string)l["portrait"];
            var scenes = new JsonObject
            {
                ["background"] = background,
                ["effects"] = new JsonObject
                {
                    ["color_filter"] = l["color_filter"]?.DeepClone(), ["color_effect"] = (string)l["color_effect"],
                    ["flashback"] = Bool(l, "flashback"), ["earthquick"] = (string)l["earthquick"], ["flash"] = (int?)l["flash"] ?? 0
                }
            };
            if (l["album"] != null) scenes["album"] = new JsonObject { ["id"] = (string)l["album"] };
            var choices = l["choices"]?.AsArray().Select(c => (JsonNode)new JsonObject
            {
                ["id"] = (string)c["id"], ["content"] = (string)c["content"], ["has_still"] = Bool(c, "has_still"),
                ["require_stone_count"] = (int?)c["require_stone_count"] ?? 0, ["jump_block_id"] = (string)c["jump_block_id"],
                ["jump_scenario_id"] = (string)c["jump_scenario_id"], ["jump_scenario_title"] = (string)c["jump_scenario_title"],
                ["jump_scenario_description"] = (string)c["jump_scenario_description"]
            }).ToArray();
            lines.Add(new JsonObject
            {
                ["id"] = (string)l["id"], ["speaker_name"] = (string)l["speaker_name"] ?? "", ["query"] = (string)l["query"] ?? "",
                ["show_balloon"] = Bool(l, "show_balloon"), ["type"] = (string)l["type"] ?? "text", ["scenes"] = scenes,
                ["inventories"] = portrait == null ? new JsonArray() : new JsonArray(new JsonObject { ["position"] = "center", ["portrait"] = portrait }),
                ["forms"] = choices == null ? null : new JsonObject { ["choices"] = new JsonArray(choices) },
                ["system"] = new JsonObject
                {
                    ["before_transition"] = (string)l["before_transition"], ["after_transition"] = (string)l["after_transition"],
                    ["jump_block_id"] = (string)l["jump_block_id"], ["isEnd"] = Bool(l, "isEnd"),
                    ["include_special_scenario"] = Bool(l, "include_special_scenario")
                }
            });
        }
        return lines;
    }

    // The chapter's images: each background and portrait its script shows, once.
    JsonObject Resources(JsonObject chapter, string host)
    {
        var lines = Script(chapter);
        JsonArray List(IEnumerable<string> names) => new(names.Where(n => n != null).Distinct().Select(n => (JsonNode)new JsonObject
            { ["id"] = n, ["updated_at"] = (string)data["resource_updated_at"], ["resource_url"] = Url(host, n) }).ToArray());
        return new JsonObject
        {
            ["backgrounds"] = List(lines.Select(l => (string)l["scenes"]["background"])),
            ["portraits"] = List(lines.SelectMany(l => l["inventories"].AsArray()).Select(i => (string)i["portrait"]))
        };
    }

    // Saves the line; records a choice; the first finish marks the chapter finished and credits its stone reward.
    JsonObject SaveChapter(User u, JsonObject chapter, NameValueCollection f)
    {
        var id = (string)chapter["id"];
        int line = Int(f, "line_number");
        var choice = f["choice_id"];
        if (!string.IsNullOrEmpty(choice))
        {
            Find(choices, choice, "choice");
            if (!u.Choices.TryGetValue(id, out var made)) u.Choices[id] = made = new();
            made.Add(choice);
        }
        int reward = 0;
        bool finished = f["finished"] == "true";
        if (finished)
        {
            u.Lines[id] = 0; // a finished chapter has no line to resume from
            if (u.Finished.Add(id)) u.Stones += reward = (int)chapter["get_stone_count"];
        }
        else u.Lines[id] = line;
        return new JsonObject { ["chapter_id"] = id, ["line_number"] = u.Lines[id], ["finished"] = finished, ["get_stone_count"] = reward };
    }

    JsonArray Album(User u, string titleId, string host)
    {
        var characters = new JsonArray();
        foreach (var c in data["albums"][titleId]?.AsArray() ?? [])
        {
            var character = c.DeepClone().AsObject();
            var badge = (string)c["character_badge_file_name"];
            character["character_badge_url"] = Url(host, badge);
            character["chapters"] = new JsonArray(c["chapters"].AsArray().Select(e =>
            {
                string collection = (string)e["collectionId"], parent = (string)e["parentChapterId"], still = (string)e["still_file_name"];
                var main = parent ?? (string)e["chapterId"];      // the book chapter the entry is read in
                var book = bookOf[main];
                var ids = ChapterIds(book);
                int index = ids.IndexOf(main);
                return (JsonNode)new JsonObject
                {
                    ["collectionId"] = collection, ["chapterId"] = (string)e["chapterId"], ["parentChapterId"] = parent,
                    ["book_id"] = (string)book["id"], ["book_name"] = (string)book["name"], ["chapter"] = index + 1,
                    ["opened"] = u.Albums.Contains(collection), ["chapterHasStill"] = still != null,
                    ["still_file_name"] = still, ["still_file_url"] = still == null ? null : Url(host, still),
                    ["isAccessibleParentChapter"] = !Bool(chapters[main], "comingSoon") && (index == 0 || u.Finished.Contains(ids[index - 1]))
                };
            }).ToArray());
            characters.Add(character);
        }
        return characters;
    }

    JsonArray Packs(string kind) => new(data["items"]["stores"].AsArray().SelectMany(store => data["items"][kind].AsArray().Select(p => (JsonNode)new JsonObject
    {
        ["product_id"] = (string)p["product_id"], ["item_type"] = (string)p["item_type"] ?? "consumable", ["store"] = (string)store, ["name"] = (string)p["name"],
        ["value"] = (int)p["value"], ["price"] = (int)p["price"]
    })).ToArray());

    // Credits an open order of this user once, for the product it was made for.
    JsonObject Credit(User u, string orderId, NameValueCollection f)
    {
        if (!Orders.TryGetValue(orderId, out var o) || o.Token != u.Token) throw new ApiError(404, "no such order " + orderId);
        if (o.Credited) throw new ApiError(409, $"order {orderId} was already credited");
        if (f["product_id"] != null && f["product_id"] != o.ProductId) throw new ApiError(400, $"order {orderId} is for {o.ProductId}, not {f["product_id"]}");
        if (string.IsNullOrEmpty(f["purchase_token"]) && string.IsNullOrEmpty(f["receipt"])) throw new ApiError(400, "no purchase token or receipt");
        int value = (int)products[o.ProductId]["value"];
        if (o.ProductId.StartsWith("honey_ticket")) u.Tickets += value; else u.Stones += value;
        o.Credited = true;
        o.PurchaseItemId = f["purchase_item_id"];
        o.PurchaseToken = f["purchase_token"];
        return new JsonObject { ["order_id"] = o.Id, ["product_id"] = o.ProductId, ["value"] = value, ["user"] = UserJson(u) };
    }

    void Claim(User u, string id)
    {
        if (u.PresentsClaimed.Contains(id)) throw new ApiError(409, $"present {id} was already claimed");
        if (!u.Presents.TryGetValue(id, out var till) || till <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) throw new ApiError(404, "no such present " + id);
        var p = presents[id];
        if ((string)p["present_type"] == "ticket") u.Tickets += (int)p["count"]; else u.Stones += (int)p["count"];
        u.Presents.Remove(id);
        u.PresentsClaimed.Add(id);
    }

    string Url(string host, string name) => $"{host}/files/{name}";

    static JsonObject Data(JsonNode d) => new() { ["data"] = d };

    static bool Bool(JsonNode o, string key) => (bool?)o[key] ?? false;

    static T Find<T>(Dictionary<string, T> from, string id, string what) =>
        from.TryGetValue(id, out var v) ? v : throw new ApiError(404, $"no such {what} {id}");

    static string Required(NameValueCollection f, string key) =>
        string.IsNullOrEmpty(f[key]) ? throw new ApiError(400, key + " is missing") : f[key];

    static int Int(NameValueCollection f, string key) =>
        int.TryParse(Required(f, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : throw new ApiError(400, key + " is not a number");
}

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 0;
        string forceUpdate = null;
        bool maintenance = false;
        double delay = 0;
        string state = null;
        for (int i = 0; i < args.Length; i++)
        {
            bool hasValue = i + 1 < args.Length;
            if (args[i] == "--port" && hasValue) port = int.Parse(args[++i]);
            else if (args[i] == "--force-update-version" && hasValue) forceUpdate = args[++i];
            else if (args[i] == "--maintenance") maintenance = true;
            else if (args[i] == "--delay" && hasValue) delay = double.Parse(args[++i], CultureInfo.InvariantCulture);
            else if (args[i] == "--state" && hasValue) state = args[++i];
            else { port = -1; break; }
        }
        if (port <= 0)
        {
            Console.Error.WriteLine("usage: GameServer --port N [--force-update-version X] [--maintenance] [--delay S] [--state FILE]");
            return 2;
        }
        using var server = new StandIn(port, forceUpdate, maintenance, delay) { StateFile = state };
        server.Start();
        Console.WriteLine($"GameServer listening on http://127.0.0.1:{port}/ (force_update_version {server.ForceUpdateVersion}, " +
                          $"maintenance {(maintenance ? "on" : "off")}, delay {delay}s)");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
