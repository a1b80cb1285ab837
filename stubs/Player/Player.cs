// The example that plays the engine player: loads the start scene, runs frames at about 60 a second and plays the
// user's input from a script file or standard input, one command a line; every log line is printed.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Vuplex.WebView;

public static class Player
{
    private static GameObject pointed;

    [DllImport("UnityTrackpadPlugin")]
    private static extern void SetMagnificationDelta(float value);

    [DllImport("UnityTrackpadPlugin")]
    private static extern void SetPanDelta(float x, float y);

    [DllImport("UnityTrackpadPlugin")]
    private static extern void SetMouseScrollDeltaY(float value);

    public static void Main(string[] args)
    {
        var reader = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        var lines = new BlockingCollection<string>();
        Task.Run(() =>
        {
            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                lines.Add(line);
            lines.CompleteAdding();
        });
        Load();
        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out var line))
            {
                if (!Execute(line))
                    break;
            }
            else
            {
                PlayerLoop.RunUntil(() => lines.Count > 0 || lines.IsCompleted, 1f);
            }
        }
    }

    /// <summary>
    /// Loads the start scene on this thread, which becomes the main thread, with the trackpad at rest.
    /// </summary>
    public static void Load()
    {
        PlayerLoop.Install();
        pointed = null;
        Trackpad(0f, 0f, 0f);
        SceneManager.LoadScene(MainScene.Build);
    }

    public static void Trackpad(float panX, float panY, float magnification)
    {
        SetPanDelta(panX, panY);
        SetMagnificationDelta(magnification);
    }

    /// <summary>
    /// Runs one command (see README); answers false for quit. Paths with spaces go in double quotes.
    /// </summary>
    public static bool Execute(string line)
    {
        var rest = line.Trim();
        if (rest == "" || rest.StartsWith("#"))
            return true;
        var command = Token(ref rest);
        switch (command)
        {
            case "wait":
                PlayerLoop.RunFor(Number(rest));
                return true;
            case "quit":
                return false;
            case "dump":
                Console.Write(Dump(rest == "" ? null : Find(Token(ref rest))));
                return true;
            case "mouse":
                LeavePointer();
                Mouse.current.Move(new Vector2(Number(Token(ref rest)), Number(rest)));
                break;
            case "press":
            case "release":
                LeavePointer();
                var button = rest == "right" ? Mouse.current.rightButton : Mouse.current.leftButton;
                if (command == "press")
                    button.Press();
                else
                    button.Release();
                break;
            case "click":
                LeavePointer();
                Mouse.current.leftButton.Press();
                Frame();
                Mouse.current.leftButton.Release();
                break;
            case "wheel":
                LeavePointer();
                Mouse.current.Scroll(new Vector2(0f, Number(rest)));
                SetMouseScrollDeltaY(Number(rest));
                Frame();
                SetMouseScrollDeltaY(0f);
                return true;
            case "key":
            case "hold":
                Key(Token(ref rest), command == "hold" ? Number(rest) : 0f);
                return true;
            case "trackpad":
                Trackpad(Number(Token(ref rest)), Number(Token(ref rest)), Number(rest));
                break;
            default:
                var target = Find(Token(ref rest));
                if (target == null)
                {
                    Console.WriteLine("No object at that path: " + line);
                    return true;
                }
                Act(command, target, rest);
                break;
        }
        Frame();
        return true;
    }

    private static void Act(string command, GameObject target, string text)
    {
        switch (command)
        {
            case "ui":
                Click(target);
                break;
            case "slider":
                Enter(target);
                Send<IPointerDownHandler>(target, handler => handler.OnPointerDown(Data()));
                // The value is set directly between pointer down and up, with no drag events; in
                // Unity, dragging a slider sends OnDrag and takes the value from the pointer
                // position.
                target.GetComponent<Slider>().value = Number(text);
                Send<IPointerUpHandler>(target, handler => handler.OnPointerUp(Data()));
                break;
            case "type":
                var field = target.GetComponent<TMP_InputField>();
                if (!field.interactable)
                {
                    Console.WriteLine("The field is locked: " + Path(target));
                    break;
                }
                // The whole text is set at once and onSubmit and onEndEdit are both invoked here;
                // in Unity these fire only when the user submits or leaves the field.
                field.text = text;
                field.onSubmit.Invoke(text);
                field.onEndEdit.Invoke(text);
                break;
            case "deselect":
                target.GetComponent<TMP_InputField>().onDeselect.Invoke(target.GetComponent<TMP_InputField>().text);
                break;
            case "pick":
                ColorUtility.TryParseHtmlString(text, out var color);
                target.GetComponent<FlexibleColorPicker>().Pick(color);
                break;
            case "page":
                ((StandInWebView)target.GetComponentInChildren<WebViewPrefab>(true).WebView).PostMessage(text);
                break;
            default:
                Console.WriteLine("Unknown command: " + command);
                break;
        }
    }

    private static void Key(string key, float seconds)
    {
        var code = key == "up" ? KeyCode.UpArrow : key == "down" ? KeyCode.DownArrow : KeyCode.Escape;
        Input.SetKey(code, true);
        if (code == KeyCode.Escape)
            Keyboard.current.escapeKey.Press();
        PlayerLoop.RunFor(Math.Max(seconds, 1f / 60f));
        Input.SetKey(code, false);
        Keyboard.current.escapeKey.Release();
        Frame();
    }

    private static void Frame()
    {
        PlayerLoop.RunFrame();
        Thread.Sleep(16);
    }

    /// <summary>
    /// Enter, down, up and click on a UI element (a toggle flips); the pointer stays on it.
    /// </summary>
    public static void Click(GameObject target)
    {
        // Events go straight to the target and its parents, with no raycast from the mouse
        // position; Unity's EventSystem sends them to the object under the pointer, so objects
        // that would cover the target don't block this click.
        Enter(target);
        Send<IPointerDownHandler>(target, handler => handler.OnPointerDown(Data()));
        Send<IPointerUpHandler>(target, handler => handler.OnPointerUp(Data()));
        Send<IPointerClickHandler>(target, handler => handler.OnPointerClick(Data()));
    }

    public static void Enter(GameObject target)
    {
        LeavePointer();
        pointed = target;
        EventSystem.pointerObject = target;
        Send<IPointerEnterHandler>(target, handler => handler.OnPointerEnter(Data()));
    }

    private static void LeavePointer()
    {
        if (pointed != null)
            Send<IPointerExitHandler>(pointed, handler => handler.OnPointerExit(Data()));
        pointed = null;
        EventSystem.pointerObject = null;
    }

    /// <summary>
    /// The event goes to the first object, from the target up, that handles it.
    /// </summary>
    public static void Send<T>(GameObject target, Action<T> call)
    {
        for (var node = target.transform; node != null; node = node.parent)
        {
            var handlers = node.GetComponents<T>();
            if (handlers.Length > 0)
            {
                foreach (var handler in handlers)
                    call(handler);
                return;
            }
        }
    }

    private static PointerEventData Data() => new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };

    /// <summary>
    /// Object names joined with "/" from a root, active objects first; a segment may also be the text shown on a
    /// child (cloned buttons).
    /// </summary>
    public static GameObject Find(string path)
    {
        var names = path.Split('/');
        var node = SceneManager.GetActiveScene().GetRootGameObjects().FirstOrDefault(g => g.name == names[0]);
        foreach (var name in names.Skip(1))
        {
            if (node == null)
                return null;
            var children = node.transform.Cast<Transform>().Select(t => t.gameObject).ToArray();
            // Unlike Unity's GameObject.Find, which returns only active objects, this takes an
            // inactive child when no active child has the name, and it can also match a child by
            // the text shown beneath it.
            node = children.FirstOrDefault(g => g.name == name && g.activeSelf)
                ?? children.FirstOrDefault(g => g.name == name)
                ?? children.FirstOrDefault(g => g.GetComponentsInChildren<TMP_Text>(true).Any(t => t.text == name));
        }
        return node;
    }

    public static string Dump(GameObject target)
    {
        var text = new StringBuilder();
        foreach (var root in target != null ? new[] { target } : SceneManager.GetActiveScene().GetRootGameObjects())
            Dump(root, target == null ? root.name : Path(root), text);
        text.AppendLine($"skybox ground {Hex("_GroundColor")} horizon {Hex("_HorizonColor")} sky {Hex("_SkyColor")}; cursor {Cursor.current?.name}");
        return text.ToString();
    }

    private static string Path(GameObject target) => target.transform.parent == null ? target.name : Path(target.transform.parent.gameObject) + "/" + target.name;

    private static string Hex(string property) => "#" + ColorUtility.ToHtmlStringRGB(RenderSettings.skybox.GetColor(property));

    private static void Dump(GameObject node, string path, StringBuilder text)
    {
        var t = node.transform;
        text.AppendLine($"{path} {(node.activeInHierarchy ? "active" : "inactive")} position {t.position} scale {t.localScale}");
        foreach (var component in node.GetComponents<Component>())
        {
            var state = component switch
            {
                TMP_Text label => $"text \"{label.text}\"",
                TMP_InputField field => $"input \"{field.text}\"{(field.interactable ? "" : " locked")}",
                Image image => $"image {image.sprite?.name} #{ColorUtility.ToHtmlStringRGB(image.color)} fill {image.fillAmount:0.##}{(image.enabled ? "" : " hidden")}",
                Toggle toggle => $"toggle {(toggle.isOn ? "on" : "off")}",
                Slider slider => $"slider {slider.value}",
                WebViewPrefab prefab => prefab.WebView == null ? "webview starting" : $"webview {prefab.WebView.Url} \"{prefab.WebView.Title}\" {prefab.WebView.Size.x}x{prefab.WebView.Size.y}",
                Renderer renderer => $"renderer {(renderer.enabled ? "shown" : "hidden")} {renderer.material?.mainTexture?.GetType().Name}",
                VideoPlayer video => $"video {System.IO.Path.GetFileName(video.url)} {(video.isPlaying ? "playing" : "stopped")}",
                _ => null,
            };
            if (state != null)
                text.AppendLine("  " + state);
        }
        foreach (Transform child in t)
            Dump(child.gameObject, path + "/" + child.name, text);
    }

    private static string Token(ref string rest)
    {
        rest = rest.TrimStart();
        var quoted = rest.StartsWith("\"");
        var end = quoted ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
        var token = end < 0 ? rest.Trim('"') : rest.Substring(quoted ? 1 : 0, end - (quoted ? 1 : 0));
        rest = end < 0 ? "" : rest.Substring(end + 1).TrimStart();
        return token;
    }

    private static float Number(string text) => float.Parse(text.Trim(), CultureInfo.InvariantCulture);
}
