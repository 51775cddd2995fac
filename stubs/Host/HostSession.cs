// Stand-in for the Unity player and a person's taps: starts the game's first scene with the stand-in server, runs frames,
// and carries out the host's typed commands (tree, click, call, type, key, wait, pause, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SocketIO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host;

public class HostSession
{
    public const float MinSettle = 1f, MaxSettle = 10f;
    public GameServer Server { get; private set; }
    public bool Done { get; private set; }
    // Random's seed at each start (a test's own); none: a different one at each start.
    public int? Seed;

    // A given server keeps its users: another device of the same server.
    public string Start(string dataDir, bool debugBuild, GameServer server = null)
    {
        dataDir = Path.GetFullPath(dataDir);
        Directory.CreateDirectory(dataDir);
        var output = new StringBuilder();
        Guard(output, () =>
        {
            EngineHost.Reset(dataDir, debugBuild, Seed);
            Done = false;
            string configFile = Path.Combine(AppContext.BaseDirectory, "config.json");
            Server = server ?? new GameServer(File.Exists(configFile) ? File.ReadAllText(configFile) : "{\"custom\":{}}", dataDir);
            SocketIOComponent.server = Server;
            TapjoyUnity.Tapjoy.currencyCallback = Server.TapjoyVideoWatched;
            var go = new GameObject("Startup");
            var startup = Type.GetType("Startup, Game");
            if (startup == null || !typeof(Component).IsAssignableFrom(startup))
                output.AppendLine("no Startup component in the game yet");
            else
                typeof(GameObject).GetMethods().First(m => m.Name == "AddComponent" && m.IsGenericMethodDefinition)
                    .MakeGenericMethod(startup).Invoke(go, null);
        });
        Guard(output, () => Settle());
        return output.ToString();
    }

    public void Settle(float min = MinSettle)
    {
        if (min > 0) EngineHost.Run(min);
        for (float t = min; SocketIOComponent.PendingCount > 0 && t < MaxSettle; t += 1f / 30f) EngineHost.Frame();
        if (EngineHost.QuitRequested) Done = true;
    }

    public string Execute(string line)
    {
        var output = new StringBuilder();
        var (cmd, rest) = Head(line.Trim());
        if (cmd.Length == 0) return "";
        Guard(output, () => Run(cmd.ToLowerInvariant(), rest, output));
        return output.ToString();
    }

    void Run(string cmd, string rest, StringBuilder output)
    {
        switch (cmd)
        {
            case "quit":
                Done = true;
                return;
            case "tree":
                if (rest.Length == 0)
                    foreach (var root in EngineHost.Roots().Where(r => r && r.activeInHierarchy)) Tree(root, 0, output);
                else if (Resolve(rest, output) is GameObject at) Tree(at, 0, output);
                return;
            case "click":
                if (Resolve(rest, output) is not GameObject clicked) return;
                Click(clicked, rest, output);
                break;
            case "call":
                var args = Tokens(rest);
                if (args.Count < 2 || !args[1].Contains('.')) throw new ArgumentException("usage: call PATH Component.Method [args]");
                if (Resolve(args[0], output) is not GameObject target) return;
                Call(target, args[0], args[1], args.Skip(2).ToArray(), output);
                break;
            case "type":
                var (path, text) = Head(rest);
                if (Resolve(path, output) is not GameObject typed) return;
                var field = Find<InputField>(typed, path, output);
                if (field == null) return;
                field.text = Unquote(text);
                field.onEndEdit.Invoke(field.text);
                break;
            case "key":
                EngineHost.PressKey(Enum.Parse<KeyCode>(rest, true));
                EngineHost.Frame();
                break;
            case "wait":
                EngineHost.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                Settle(0);
                return;
            case "pause":
                EngineHost.Pause(float.Parse(rest, CultureInfo.InvariantCulture));
                break;
            default:
                output.AppendLine("unknown command " + cmd + " (tree, click, call, type, key, wait, pause, quit)");
                return;
        }
        Settle();
    }

    static void Guard(StringBuilder output, Action action)
    {
        try { action(); }
        catch (Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            output.AppendLine("error: " + e);
        }
    }

    // A player's tap, as Unity's event system gives it to every control on the object: an enabled pressure button gets
    // pointer down and up in the same frame, a press too short to be long, then an interactable Button raises its
    // onClick and a Toggle flips (a disabled or non-interactable one gets none). The tap selects the object first.
    static void Click(GameObject go, string path, StringBuilder output)
    {
        var comps = go.GetComponents<Component>();
        var press = comps.FirstOrDefault(c => c is IPointerDownHandler && c is IPointerUpHandler && c is Behaviour { isActiveAndEnabled: true });
        var selectable = (Selectable)comps.OfType<Button>().FirstOrDefault() ?? comps.OfType<Toggle>().FirstOrDefault();
        if (press == null && selectable == null) output.AppendLine("no Button, Toggle or pressure button on " + path);
        else if (press == null && !selectable.interactable) output.AppendLine("button " + path + " is not interactable");
        else
        {
            EventSystem.current.SetSelectedGameObject(go);
            if (press != null)
            {
                // Only pointer down and up are sent here, and only to the first enabled component
                // that handles both; Unity's event system would deliver each event to every
                // handler on the object, or bubble it up to the nearest parent that handles it,
                // and would also send a pointer click.
                var tap = new PointerEventData(EventSystem.current);
                ((IPointerDownHandler)press).OnPointerDown(tap);
                ((IPointerUpHandler)press).OnPointerUp(tap);
            }
            // Only the interactable flag is checked before onClick is raised or the Toggle flips,
            // so a Button or Toggle whose own component is disabled still reacts here; Unity's
            // Button and Toggle ignore the tap unless the component is active and enabled as well
            // as interactable.
            if (selectable is Button { interactable: true } button) button.onClick.Invoke();
            else if (selectable is Toggle { interactable: true } toggle) toggle.isOn = !toggle.isOn;
        }
    }

    static T Find<T>(GameObject go, string path, StringBuilder output) where T : Component
    {
        var c = go.GetComponents<Component>().OfType<T>().FirstOrDefault();
        if (c == null) output.AppendLine("no " + typeof(T).Name + " on " + path);
        return c;
    }

    static IEnumerable<GameObject> Children(GameObject go)
    {
        for (int i = 0; i < go.transform.childCount; i++)
        {
            var child = go.transform.GetChild(i).gameObject;
            if (child && child.activeInHierarchy) yield return child;
        }
    }

    public static GameObject Resolve(string path, StringBuilder output = null)
    {
        var names = Unquote(path).Split('/', StringSplitOptions.RemoveEmptyEntries);
        // "NAME#k": the k-th (from 0) of the active siblings named NAME.
        GameObject Walk(IEnumerable<GameObject> gos, int i)
        {
            var part = names[i].Split('#');
            var named = gos.Where(g => g.name == part[0]);
            if (part.Length > 1) named = named.Skip(int.Parse(part[1])).Take(1);
            return named.Select(g => i == names.Length - 1 ? g : Walk(Children(g), i + 1)).FirstOrDefault(f => f != null);
        }
        var found = names.Length == 0 ? null : Walk(EngineHost.Roots().Where(r => r && r.activeInHierarchy), 0);
        if (found == null) output?.AppendLine("no object " + path);
        return found;
    }

    static void Tree(GameObject go, int depth, StringBuilder output)
    {
        output.Append(new string(' ', depth * 2)).Append(go.name);
        var comps = go.GetComponents<Component>().Where(c => c && !(c is Transform)).ToList();
        if (comps.Count > 0) output.Append(" (").Append(string.Join(", ", comps.Select(c => c.GetType().Name))).Append(')');
        foreach (var c in comps)
        {
            if (c is Text t) output.Append(" \"").Append(t.text).Append('"');
            else if (c is InputField f) output.Append(" input \"").Append(f.text).Append('"');
            else if (c is Toggle g) output.Append(g.isOn ? " on" : " off");
            else if (c is Image i && i.fillAmount < 1f) output.Append(" fill ").Append(i.fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
        }
        output.AppendLine();
        foreach (var child in Children(go)) Tree(child, depth + 1, output);
    }

    static void Call(GameObject go, string path, string spec, string[] args, StringBuilder output)
    {
        int dot = spec.LastIndexOf('.');
        string compName = spec.Substring(0, dot), methodName = spec.Substring(dot + 1);
        var comp = go.GetComponents<Component>().FirstOrDefault(c => c && (c.GetType().Name == compName || c.GetType().FullName == compName));
        if (comp == null) { output.AppendLine("no " + compName + " on " + path); return; }
        var method = comp.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .Where(m => m.Name == methodName)
            .FirstOrDefault(m => m.GetParameters().Length >= args.Length && m.GetParameters().Count(p => !p.IsOptional) <= args.Length);
        if (method == null) { output.AppendLine("no public method " + methodName + " with " + args.Length + " args on " + compName); return; }
        var values = method.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        var result = method.Invoke(method.IsStatic ? null : comp, values);
        if (method.ReturnType != typeof(void)) output.AppendLine("=> " + (result ?? "null"));
    }

    static object Convert(string s, Type type)
    {
        if (type == typeof(string)) return s;
        if (type.IsEnum) return Enum.Parse(type, s, true);
        if (type == typeof(UnityEngine.EventSystems.PointerEventData))
        {
            var xy = s.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = new Vector2(xy[0], xy[1]) };
        }
        if (type == typeof(bool)) return bool.Parse(s);
        return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }

    static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : s;

    static (string head, string rest) Head(string s)
    {
        s = s.Trim();
        int end = s.StartsWith('"') ? s.IndexOf('"', 1) + 1 : s.IndexOfAny(new[] { ' ', '\t' });
        if (end <= 0) end = s.Length;
        return (Unquote(s.Substring(0, end)), s.Substring(end).Trim());
    }

    static List<string> Tokens(string s)
    {
        var list = new List<string>();
        for (var (head, rest) = Head(s); head.Length > 0 || rest.Length > 0; (head, rest) = Head(rest)) list.Add(head);
        return list;
    }
}
