// The start's host program: boots the GameDataManager scene and runs frames at about
// 60 a second, reading commands from standard input between frames (a reader thread feeds a queue).
// Commands: tap PATH, type PATH TEXT, touch X Y, flick left|right Y, drag PATH DX DY, wait S,
// waitfor PATH [S], pause, resume, notify FROM, dump [PATH], quit; for the touch effects, down X Y, move X Y,
// up X Y (one touch held down, moved, lifted) and where PATH (the object's world position). Lines starting
// with # are skipped.
// It ends on quit, at the end of input once the queued commands are done, or when the app quits.
using System.Collections.Concurrent;
using System.Globalization;
using Firebase.Messaging;
using Host = UnityEngine.Host;

var commands = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) commands.Add(line);
    commands.CompleteAdding();
}) { IsBackground = true }.Start();

Host.ProjectRoot = FindRoot();
Host.Boot("GameDataManager");
while (!Host.QuitRequested)
{
    if (commands.TryTake(out var line))
    {
        if (!Run(line.Trim())) break;
    }
    else if (commands.IsCompleted) break;
    else
    {
        Host.Frame();
        Thread.Sleep(16);
    }
}
return 0;

static bool Run(string line)
{
    if (line.Length == 0 || line.StartsWith('#')) return true;
    Console.WriteLine("> " + line);
    var space = line.IndexOf(' ');
    var verb = space < 0 ? line : line[..space];
    var rest = space < 0 ? "" : line[(space + 1)..].Trim();
    var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (verb)
        {
            case "quit": return false;
            case "tap": Host.Tap(rest); break;
            case "type":
                Host.Type(words[0], rest.Length > words[0].Length ? rest[(words[0].Length + 1)..] : "");
                break;
            case "touch":
                Host.TouchDown(Num(words[0]), Num(words[1]));
                Host.Frame();
                Host.TouchUp(Num(words[0]), Num(words[1]));
                Host.Frame();
                break;
            case "down": Host.TouchDown(Num(words[0]), Num(words[1])); Host.Frame(); break;
            case "move": Host.TouchMove(Num(words[0]), Num(words[1])); Host.Frame(); break;
            case "up": Host.TouchUp(Num(words[0]), Num(words[1])); Host.Frame(); break;
            case "where":
                if (Host.Find(rest) is { } found)
                    Console.WriteLine(FormattableString.Invariant($"{rest} {found.transform.position.x} {found.transform.position.y} {found.transform.position.z}"));
                else Console.WriteLine($"where {rest}: not active");
                break;
            case "flick":
                if (words[0] != "left" && words[0] != "right") throw new FormatException("flick left|right Y");
                Host.Flick(words[0] == "left", Num(words[1]));
                break;
            case "drag":
                Host.Drag(string.Join(' ', words[..^2]), Num(words[^2]), Num(words[^1]));
                break;
            case "wait": Host.RunFor(Num(words[0])); break;
            case "waitfor":
            {
                // The last word is the time-out in seconds when it is a number (default 30).
                var path = rest;
                float seconds = 30;
                if (words.Length > 1 && float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var s))
                {
                    seconds = s;
                    path = string.Join(' ', words[..^1]);
                }
                if (!Host.RunUntil(() => Host.Find(path) != null, seconds))
                    Console.WriteLine($"waitfor {path}: not active after {seconds.ToString(CultureInfo.InvariantCulture)} s");
                break;
            }
            case "pause": Host.Pause(true); break;
            case "resume": Host.Pause(false); break;
            case "notify": FirebaseMessaging.HostSend(rest); break;
            case "dump": Console.WriteLine(Host.Dump(rest.Length == 0 ? null : rest).TrimEnd('\n')); break;
            default: Console.WriteLine($"unknown command: {verb}"); break;
        }
    }
    catch (Exception e) when (e is InvalidOperationException or FormatException or IndexOutOfRangeException or ArgumentException)
    {
        Console.WriteLine($"{verb}: {e.Message}");
    }
    return true;
}

static float Num(string text) => float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

// The repository root: the folder holding Game.sln, above the working folder or the program.
static string FindRoot()
{
    foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Game.sln"))) return dir.FullName;
    return Directory.GetCurrentDirectory();
}
