// The example start: does BepInEx's and the game's part (load the world, add the plug-in as BepInEx does), then reads
// commands from standard input, one a line, and runs frames between them. See the README for the commands.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using InControl;
using Meltavio.CompletionistMap;
using StandIns;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

// Loads a world file (the first argument, or world.json beside the executable), adds the Mod
// component to an object kept across scene loads, runs one frame, then reads commands from
// standard input one line at a time. Each command line is echoed with "> " and handed to Run,
// which switches on its first word; most commands change input or game state and then advance one
// or more frames so the plug-in reacts. Replies are indented two spaces and parse errors are
// printed with "! ". Dump prints object paths in the form that Resolve reads back for the "ui"
// command.
var world = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "world.json");
World.Load(world);
var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<Mod>();
Frames(1);

string line;
while ((line = Console.In.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Blank lines and lines starting with '#' are skipped without being echoed.
    if (words.Length == 0 || words[0].StartsWith('#')) continue;
    Console.WriteLine($"> {line.Trim()}");
    try
    {
        // Checked before Run so the loop ends here; end of input also ends it.
        if (words[0] == "quit") break;
        Run(words);
    }
    catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException)
    {
        // A missing argument throws IndexOutOfRangeException, a bad number FormatException and an
        // unknown enum name ArgumentException; only these are reported and reading continues,
        // while any other exception leaves the loop.
        Console.WriteLine($"! {e.Message}");
    }
}

static void Run(string[] w)
{
    switch (w[0])
    {
        case "frames": Frames(int.Parse(w[1])); break;
        // Pressing and releasing in separate frames lets the plug-in see both the press and the
        // release.
        case "key": GameInput.Hold(Key(w[1])); Frames(1); GameInput.Release(Key(w[1])); Frames(1); break;
        case "hold":
            // A mouse button name is tried first, case-insensitively; any other word is parsed as
            // a key.
            if (Enum.TryParse<Mouse>(w[1], true, out var held)) GameInput.HoldMouse(held); else GameInput.Hold(Key(w[1]));
            Frames(1); break;
        case "release":
            if (Enum.TryParse<Mouse>(w[1], true, out var released)) GameInput.ReleaseMouse(released); else GameInput.Release(Key(w[1]));
            Frames(1); break;
        case "mouse": GameInput.MousePosition = new Vector2(Number(w[1]), Number(w[2])); Frames(1); break;
        case "click":
            // "click left" becomes LeftButton, because "Button" is appended before parsing.
            var button = Enum.Parse<Mouse>(w[1] + "Button", true);
            // A real click keeps the button down for about a tenth of a second.
            GameInput.HoldMouse(button); Frames(6); GameInput.ReleaseMouse(button); Frames(1); break;
        case "scroll": GameInput.Scroll(Number(w[1])); Frames(1); break;
        case "map": Say(World.OpenMap() ? "map open" : "map refused"); Frames(1); break;
        case "quickmap": Say(World.OpenQuickMap() ? "quick map open" : "quick map refused"); Frames(1); break;
        case "close": World.CloseMap(); Frames(1); break;
        case "scene": World.EnterScene(w[1], w.Length > 2 ? w[2] : null); Frames(2); break;
        case "ui":
            // The path is every word between "ui" and the action, rejoined with spaces so names
            // may contain spaces; when the second-to-last word is "down", the last word is the
            // button, so both are cut. For example, "ui Canvas/Pin#1 down left" gives the path
            // "Canvas/Pin#1" and a left PointerDown.
            var target = Resolve(string.Join(' ', w[1..^(w[^2] == "down" ? 2 : 1)]));
            if (!target) { Say("no such UI object"); break; }
            // Entering while the left button is held passes Left, so a drag onto the object is
            // seen as one; otherwise no button is passed.
            if (w[^1] == "enter") Engine.PointerEnter(target, GameInput.IsHeld(Mouse.LeftButton) ? PointerEventData.InputButton.Left : null);
            else if (w[^1] == "exit") Engine.PointerExit(target);
            else Engine.PointerDown(target, Enum.Parse<PointerEventData.InputButton>(w[^1], true));
            Frames(1); break;
        case "gui": Engine.ClickGui(string.Join(' ', w[1..])); Frames(1); break;
        case "config":
            // Splits on the first '=' only, so "config A = x=y" sets key "A" to "x=y".
            var setting = string.Join(' ', w[1..]).Split('=', 2);
            if (setting.Length < 2) throw new FormatException("config KEY = VALUE");
            Mod.Instance.Config.SetFromText(setting[0].Trim(), setting[1].Trim());
            Frames(1); break;
        case "hurt": HeroController.instance.TakeHit(int.Parse(w[1])); Frames(1); break;
        case "travel": World.Travel(w[1], w.Length > 2 ? w[2] : null); Frames(2); break;
        case "pin": Say(World.PlacePin() ? "pin placed" : "no pin placed"); Frames(1); break;
        case "pd":
            // Enum fields are parsed by name, case-insensitively; other fields go through
            // Convert.ChangeType with the invariant culture, and a bad value throws
            // FormatException, which the loop reports.
            var field = typeof(PlayerData).GetField(w[1], BindingFlags.Public | BindingFlags.Instance)
                        ?? throw new ArgumentException($"no PlayerData field {w[1]}");
            field.SetValue(PlayerData.instance, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, w[2], true)
                : Convert.ChangeType(w[2], field.FieldType, CultureInfo.InvariantCulture));
            Frames(1); break;
        case "scenebool":
            SceneData.instance.persistentBools.SetValue(new PersistentItemData<bool> { SceneName = w[1], ID = w[2], Value = bool.Parse(w[3]) });
            Frames(1); break;
        case "dump": Dump(); break;
        default: Say($"unknown command {w[0]}"); break;
    }
}

// Key names are parsed case-insensitively.
static Key Key(string name) => Enum.Parse<Key>(name, true);
// The invariant culture makes "0.5" parse the same under any system locale.
static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
static void Say(string text) => Console.WriteLine($"  {text}");

// Frames run at the game's pace (60 a second), so that work the plug-in does off the main thread keeps up as in play.
static void Frames(int count)
{
    var clock = Stopwatch.StartNew();
    for (int i = 0; i < count; i++)
    {
        Engine.RunFrame();
        // The target time is cumulative from the start, (i+1)*1000/60 ms with integer division
        // (16, 33, 50, ...), so a late frame skips its sleep and the later frames catch up.
        var ahead = (i + 1) * 1000 / 60 - (int)clock.ElapsedMilliseconds;
        if (ahead > 0) Thread.Sleep(ahead);
    }
}

// A path names each object; among siblings of the same name, "#N" picks the Nth (from 0), as dump prints it.
static string PathOf(Transform t)
{
    if (!t.parent) return t.name;
    // Same-named siblings get a "#N" suffix only when there is more than one: two "Pin" children
    // become "Map/Pin#0" and "Map/Pin#1".
    var same = t.parent.Cast<Transform>().Where(c => c.name == t.name).ToList();
    return PathOf(t.parent) + "/" + t.name + (same.Count > 1 ? $"#{same.IndexOf(t)}" : "");
}

static GameObject Resolve(string path)
{
    var parts = path.Split('/');
    // Unity's GameObject.Find returns only active objects, so a path that starts at an inactive
    // object resolves to null.
    var current = GameObject.Find(parts[0])?.transform;
    foreach (var part in parts.Skip(1))
    {
        if (!current) return null;
        // LastIndexOf lets a name contain an earlier '#'; with no suffix, the first match is
        // taken, and an index past the end gives null.
        var hash = part.LastIndexOf('#');
        var name = hash < 0 ? part : part[..hash];
        current = current.Cast<Transform>().Where(c => c.name == name).ElementAtOrDefault(hash < 0 ? 0 : int.Parse(part[(hash + 1)..]));
    }
    return current ? current.gameObject : null;
}
static string At(Transform t) => $"({t.position.x:0.##}, {t.position.y:0.##})";
static string Rgb(Color c) => $"rgba({c.r:0.##}, {c.g:0.##}, {c.b:0.##}, {c.a:0.##})";

static void Dump()
{
    // Inactive objects are left out, and ordinal sorting by path keeps the dump order stable from
    // run to run.
    static T[] Live<T>() where T : Component =>
        Object.FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).OrderBy(c => PathOf(c.transform), StringComparer.Ordinal).ToArray();
    foreach (var r in Live<SpriteRenderer>().Where(r => r.enabled))
        Say($"sprite {PathOf(r.transform)} at {At(r.transform)} {Rgb(r.color)} x{r.transform.lossyScale.x:0.##}");
    foreach (var t in Live<TMProOld.TextMeshPro>())
        Say($"text {PathOf(t.transform)} at {At(t.transform)} \"{t.text}\"");
    foreach (var t in Live<UnityEngine.UI.Text>())
        Say($"uitext {PathOf(t.transform)} \"{t.text}\" {Rgb(t.color)}");
    foreach (var i in Live<UnityEngine.UI.Image>())
        Say($"image {PathOf(i.transform)} {Rgb(i.color)}");
    foreach (var (label, rect) in Engine.GuiButtons)
        Say($"button \"{label}\" at ({rect.x:0}, {rect.y:0})");
    // HUD lines are printed only while a hero exists.
    if (HeroController.UnsafeInstance)
    {
        var pd = PlayerData.instance;
        Say($"hud health {pd.health}/{pd.maxHealth}, silk {pd.silk}/{pd.silkMax}, geo {pd.geo}");
        foreach (var carried in DeliveryQuestItem.ActiveItems) Say($"hud {carried.Item.name} {carried.CurrentCount}/{carried.MaxCount}");
    }
    Say($"scene {GameManager.instance.sceneName}" + (HeroController.UnsafeInstance ? $", hero at {At(HeroController.instance.transform)}" : ""));
}
