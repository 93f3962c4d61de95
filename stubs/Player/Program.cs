/*
 * The host: does the engine's part for the game, headless. It builds the scene objects the game
 * looks up, lets the engine stand-in call Awake/Start/Update, and reads commands, one a line, from
 * standard input or from the file given as its argument:
 *   frames N | click PATH | key NAME | mouse X Y | down [BUTTON] | up [BUTTON] | type PATH TEXT |
 *   set PATH VALUE | screen | fonts | quit
 * BUTTON is 0 for the left mouse button (the default) and 1 for the right one.
 * A PATH with spaces in `type` and `set` is written in double quotes. `screen` prints the active
 * object tree with each text's content. `fonts` applies the font mod (PHRLoader) to each text on
 * screen, as the game's text components host it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public static class Program
{
    const float FRAME = 1f / 30f;

    public static int Main(string[] args) {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        BuildScene();
        string line;
        while (!EngineHost.quitRequested && (line = input.ReadLine()) != null) {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (!Run(line)) break;
        }
        return 0;
    }

    /// <summary>The scene the game expects: its canvas and camera, the Game object, the Prolog
    /// knowledge base and the audio objects.</summary>
    public static void BuildScene() {
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.tag = "MainCanvas";
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
        // A screen-space canvas: its centre is the screen's, so a UI object's position is in pixels.
        canvas.transform.position = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0);

        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        var prolog = new GameObject("Prolog");
        prolog.AddComponent<Prolog.PrologConsole>();
        var kb = new GameObject("GlobalKB");
        kb.transform.SetParent(prolog.transform, false);
        kb.AddComponent<Prolog.KB>();

        new GameObject("MusicPlayer").AddComponent<Assets.Code.Music.MusicPlayer>();
        new GameObject("UI FX All").AddComponent<Assets.Code.Music.UIEffectsMixer>();
        var audio = new GameObject("Audio");
        new GameObject("Effects").transform.SetParent(audio.transform, false);

        new GameObject("Game").AddComponent<global::Game.Game>();
    }

    /// <summary>Runs one command; false stops the host. An exception thrown by the game while it
    /// handles the command is logged, as the engine's event system does, and play goes on.</summary>
    public static bool Run(string line) {
        try {
            return RunCommand(line);
        } catch (Exception e) when (!(e is FormatException)) {
            Debug.LogException(e);
            return !EngineHost.quitRequested;
        }
    }

    static bool RunCommand(string line) {
        string cmd = line.Split(' ')[0];
        string rest = line.Substring(cmd.Length).Trim();
        switch (cmd) {
            case "frames":
                Frames(int.Parse(rest));
                break;
            case "click":
                Click(rest.Trim('"'));
                Frames(1);
                break;
            case "key":
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), rest);
                EngineHost.SetKey(key, true);
                Frames(1);
                EngineHost.SetKey(key, false);
                Frames(1);
                break;
            case "mouse":
                var xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                EngineHost.SetMousePosition(float.Parse(xy[0]), float.Parse(xy[1]));
                Frames(1);
                break;
            case "down":
            case "up":
                EngineHost.SetMouseButton(rest.Length == 0 ? 0 : int.Parse(rest), cmd == "down");
                Frames(1);
                break;
            case "type":
            case "set":
                string path, text;
                if (rest.StartsWith("\"")) {
                    int end = rest.IndexOf('"', 1);
                    path = rest.Substring(1, end - 1);
                    text = rest.Substring(end + 1).Trim();
                } else {
                    int sp = rest.IndexOf(' ');
                    path = sp < 0 ? rest : rest.Substring(0, sp);
                    text = sp < 0 ? "" : rest.Substring(sp + 1);
                }
                if (cmd == "type") Type(path, text); else Set(path, text);
                Frames(1);
                break;
            case "screen":
                Console.Write(Screen());
                break;
            case "fonts":
                foreach (var root in EngineHost.GetRootObjects()) Fonts(root.transform);
                break;
            case "quit":
                return false;
            default:
                Console.Error.WriteLine("unknown command: " + line);
                break;
        }
        return !EngineHost.quitRequested;
    }

    public static void Frames(int n) {
        for (int i = 0; i < n && !EngineHost.quitRequested; i++) {
            EngineHost.RunFrame(FRAME);
        }
    }

    /// <summary>Clicks the active object at that path as the event system would: an enabled Button
    /// that is interactable fires onClick, a Toggle flips, and pointer-click handlers are
    /// called.</summary>
    public static void Click(string path) {
        var go = Find(path);
        if (go == null) {
            Console.Error.WriteLine("click: no active object at " + path);
            return;
        }
        var toggle = Get<Toggle>(go);
        if (toggle != null && toggle.interactable) {
            toggle.isOn = !toggle.isOn;
        }
        var button = Get<Button>(go);
        if (button != null && button.enabled && button.interactable) {
            button.onClick.Invoke();
        }
        var data = new PointerEventData(EventSystem.current);
        foreach (var handler in go.GetComponents<IPointerClickHandler>()) {
            handler.OnPointerClick(data);
        }
    }

    /// <summary>The active object at that path, as the player sees it: where siblings share a name,
    /// each is tried in turn, and nothing is made up where the path leads nowhere.</summary>
    /// A part NAME[N] takes only the Nth (from 1) of the active siblings of that name.
    static GameObject Find(string path) {
        var parts = path.Split('/');
        var roots = new List<Transform>();
        foreach (var root in EngineHost.GetRootObjects()) roots.Add(root.transform);
        return Find(roots, parts, 0);
    }

    static GameObject Find(List<Transform> siblings, string[] parts, int i) {
        string name = parts[i];
        int index = -1;
        var m = Regex.Match(name, @"^(.*)\[(\d+)\]$");
        if (m.Success) {
            name = m.Groups[1].Value;
            index = int.Parse(m.Groups[2].Value);
        }
        int seen = 0;
        foreach (var tr in siblings) {
            if (!tr.gameObject.activeSelf || tr.gameObject.name != name) continue;
            if (index >= 0 && ++seen != index) continue;
            if (i == parts.Length - 1) return tr.gameObject;
            var children = new List<Transform>();
            foreach (Transform child in tr) children.Add(child);
            var found = Find(children, parts, i + 1);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>Sets an input field's text and submits it.</summary>
    public static void Type(string path, string text) {
        var go = Find(path);
        var field = go != null ? Get<InputField>(go) : null;
        if (field == null) {
            Console.Error.WriteLine("type: no input field at " + path);
            return;
        }
        field.text = text;
        field.onEndEdit.Invoke(text);
    }

    /// <summary>Picks a dropdown's item by index, moves a slider or sets a toggle, and fires its
    /// change event, as the engine's UI does on a player's click.</summary>
    public static void Set(string path, string value) {
        var go = Find(path);
        var dropdown = go != null ? Get<Dropdown>(go) : null;
        var slider = go != null ? Get<Slider>(go) : null;
        var toggle = go != null ? Get<Toggle>(go) : null;
        if (dropdown != null) {
            dropdown.value = int.Parse(value);
        } else if (slider != null) {
            slider.value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        } else if (toggle != null) {
            toggle.isOn = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        } else {
            Console.Error.WriteLine("set: no dropdown, slider or toggle at " + path);
        }
    }

    /// <summary>The active object tree, two spaces a level, with each object's text and the state
    /// of its controls.</summary>
    public static string Screen() {
        var sb = new StringBuilder();
        foreach (var root in EngineHost.GetRootObjects()) {
            Print(root.transform, 0, sb);
        }
        return sb.ToString();
    }

    static void Print(Transform tr, int depth, StringBuilder sb) {
        var go = tr.gameObject;
        if (!go.activeSelf) return;
        sb.Append(' ', depth * 2).Append(go.name);
        var button = Get<Button>(go);
        if (button != null) sb.Append(button.enabled && button.interactable ? " [button]" : " [button, disabled]");
        var toggle = Get<Toggle>(go);
        if (toggle != null) sb.Append(toggle.isOn ? " [x]" : " [ ]");
        var field = Get<InputField>(go);
        if (field != null) sb.Append(" [input: ").Append(field.text).Append(']');
        var slider = Get<Slider>(go);
        if (slider != null) sb.Append(" [slider ").Append(slider.value).Append(']');
        // Placeholders gain an empty dropdown wherever the game looks for one: only a filled one shows.
        var dropdown = Get<Dropdown>(go);
        if (dropdown != null && dropdown.options.Count > 0) {
            sb.Append(" [dropdown");
            for (int i = 0; i < dropdown.options.Count; i++) {
                sb.Append(i == 0 ? ": " : " | ").Append(i == dropdown.value ? ">" : "").Append(dropdown.options[i].text);
            }
            sb.Append(']');
        }
        var tmp = Get<TextMeshProUGUI>(go);
        if (tmp != null) Label(sb, tmp.text, tmp.color);
        var text = Get<Text>(go);
        if (text != null) Label(sb, text.text, text.color);
        sb.Append('\n');
        foreach (Transform child in tr) {
            Print(child, depth + 1, sb);
        }
    }

    /// <summary>Loads the mod's font into each active text under the object and prints the size,
    /// atlas and glyph count the text's font then has.</summary>
    static void Fonts(Transform tr) {
        if (!tr.gameObject.activeSelf) return;
        var tmp = Get<TextMeshProUGUI>(tr.gameObject);
        if (tmp != null) {
            PHRLoader.PHRLoader.LoadFont(tmp);
            var font = tmp.font;
            Console.WriteLine("{0}: {1} {2} pt, atlas {3}x{4}, {5} glyphs", tr.gameObject.name, font.name, font.fontInfo.PointSize,
                font.atlas.width, font.atlas.height, font.characterDictionary.Count);
        }
        foreach (Transform child in tr) Fonts(child);
    }

    /// <summary>The component the object holds, without the placeholder's adding one.</summary>
    static T Get<T>(GameObject go) where T : Component {
        foreach (var c in go.GetComponents<Component>()) {
            if (c is T t) return t;
        }
        return null;
    }

    static void Label(StringBuilder sb, string text, Color color) {
        if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
        if (color == Color.gray) sb.Append(" (grey)");
    }
}
