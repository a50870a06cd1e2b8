using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host: boots the game at the first scene (or the one named on the command line) and runs
/// frames on typed commands, printing what changed on the screen after each.
/// </summary>
public static class Program
{
    static readonly Dictionary<Text, string> shown = new Dictionary<Text, string>();
    static float elapsed;
    static GameObject hovered;

    public static void Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        EngineHost.Reset("playerprefs.txt");
        Scenes.Register();
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"  {Stamp()}[scene] {scene.name}");
        EngineHost.Boot(typeof(GameManager).Assembly, args.Length > 0 ? args[0] : null);
        // The first frame runs the Starts, so the first screen printed is the one a player sees.
        EngineHost.Frame();
        PrintLog();
        PrintTexts();

        string line;
        while ((line = Console.ReadLine()) != null && Command(line))
        {
        }
    }

    /// <summary>Runs one typed command and prints what changed on the screen; false on quit.</summary>
    internal static bool Command(string line)
    {
        string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        Console.WriteLine("> " + line.Trim());
        if (w[0] == "quit") return false;
        elapsed = 0f;
        try
        {
            Run(w[0], w.Length > 1 ? w[1].Trim() : "");
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Console.WriteLine("  [play] " + e.Message);
        }
        PrintLog();
        PrintTexts();
        return true;
    }

    static void Run(string command, string arg)
    {
        string[] a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (command)
        {
            case "wait":
                Frames(Num(a[0]));
                break;
            case "hold":
                EngineHost.SetControl(a[0], true);
                Frames(Num(a[1]));
                EngineHost.SetControl(a[0], false);
                break;
            case "press":
                // Down for one frame, then a frame that sees the release, so presses can follow.
                EngineHost.SetControl(a[0], true);
                EngineHost.Frame();
                EngineHost.SetControl(a[0], false);
                Frames(0f);
                break;
            case "down":
                EngineHost.SetControl(a[0], true);
                break;
            case "up":
                EngineHost.SetControl(a[0], false);
                break;
            case "mouse":
                EngineHost.MoveMouse(new Vector2(Num(a[0]), Num(a[1])));
                Frames(0f);
                break;
            case "click":
                Click(arg);
                break;
            case "slide":
                Slide(arg);
                break;
            case "hover":
                Hover(arg);
                break;
            case "show":
                Show(arg);
                break;
            default:
                Console.WriteLine("  [play] unknown command: " + command);
                break;
        }
    }

    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// At least one frame; on longer runs the screen is read once a second, so passing captions
    /// are seen without every frame's change printed.
    /// </summary>
    static void Frames(float seconds)
    {
        int count = Math.Max(1, (int)Math.Round(seconds * 60f));
        for (int i = 1; i <= count; i++)
        {
            EngineHost.Frame();
            elapsed = i / 60f;
            PrintLog();
            if (i % 60 == 0 && i < count) PrintTexts();
        }
    }

    static void Click(string target)
    {
        var button = EngineHost.All<Button>().FirstOrDefault(b =>
            b.gameObject.activeInHierarchy && b.enabled && b.interactable &&
            (b.name == target || b.GetComponentsInChildren<Text>().Any(t => Plain(t.text) == target)));
        if (button == null)
        {
            Console.WriteLine("  [play] no active button: " + target);
            return;
        }
        button.onClick.Invoke();
        Frames(0f);
    }

    static void Slide(string arg)
    {
        int cut = arg.LastIndexOf(' ');
        string name = cut > 0 ? arg.Substring(0, cut) : arg;
        var slider = EngineHost.All<Slider>().FirstOrDefault(s => s.gameObject.activeInHierarchy && s.name == name);
        if (slider == null)
        {
            Console.WriteLine("  [play] no active slider: " + name);
            return;
        }
        slider.value = Num(arg.Substring(cut + 1));
        Console.WriteLine($"  {name} = {slider.value.ToString("0.##", CultureInfo.InvariantCulture)}");
        Frames(0f);
    }

    // Pointer exit to the element hovered before, then pointer enter to the named one, as Unity's
    // UI sends them when the pointer moves.
    static void Hover(string name)
    {
        var target = EngineHost.All<Transform>().FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy);
        if (target == null)
        {
            Console.WriteLine("  [play] no active element: " + name);
            return;
        }
        var data = new PointerEventData();
        if (hovered != null)
        {
            foreach (var h in hovered.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
        }
        hovered = target.gameObject;
        foreach (var h in hovered.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
        Frames(0f);
    }

    static void Show(string name)
    {
        var t = EngineHost.All<Transform>().FirstOrDefault(x => x.name == name);
        if (t == null)
        {
            Console.WriteLine("  [play] no object: " + name);
            return;
        }
        Vector3 p = t.position;
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
            "  {0}: position ({1:0.00}, {2:0.00}, {3:0.00}), heading {4:0.0}, active {5}",
            name, p.x, p.y, p.z, t.eulerAngles.y, t.gameObject.activeInHierarchy));
    }

    static void PrintLog()
    {
        foreach (string l in EngineHost.TakeLog()) Console.WriteLine($"  {Stamp()}[log] {l}");
    }

    /// <summary>
    /// Prints the visible texts that appeared or changed ("+") and those that were hidden ("-")
    /// since the last print. Texts of an unloaded scene go silently.
    /// </summary>
    static void PrintTexts()
    {
        var now = new Dictionary<Text, string>();
        foreach (var t in EngineHost.All<Text>())
        {
            if (Visible(t)) now[t] = Plain(t.text);
        }
        foreach (var kv in shown)
        {
            if (kv.Key != null && !now.ContainsKey(kv.Key)) Console.WriteLine($"  {Stamp()}- {kv.Value}");
        }
        foreach (var kv in now)
        {
            if (!shown.TryGetValue(kv.Key, out string old) || old != kv.Value) Console.WriteLine($"  {Stamp()}+ {kv.Value}");
        }
        shown.Clear();
        foreach (var kv in now) shown[kv.Key] = kv.Value;
    }

    internal static bool Visible(Text t)
    {
        if (!t.gameObject.activeInHierarchy || !t.enabled || t.color.a <= 0f || string.IsNullOrWhiteSpace(t.text)) return false;
        bool onCanvas = false;
        for (Transform p = t.transform; p != null; p = p.parent)
        {
            var canvas = p.GetComponent<Canvas>();
            if (canvas == null) continue;
            if (!canvas.enabled) return false;
            onCanvas = true;
        }
        return onCanvas;
    }

    // Rich-text tags dropped and lines joined, so each text prints on one line.
    static string Plain(string s) => Regex.Replace(s ?? "", "<[^>]*>", "").Replace("\n", " / ").Trim();

    static string Stamp() => elapsed > 0.05f ? $"[{elapsed:0.0}s] " : "";
}
