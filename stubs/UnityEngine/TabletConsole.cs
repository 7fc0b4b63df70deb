// Stand-in of the tablet's screen and fingers: one console command a line, run on the main thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class TabletConsole
    {
        // Commands that the plug-in stand-ins bring (uniwebview://, pinch, twist, swipe): name -> handler of the rest of the line.
        public static readonly Dictionary<string, Action<string>> commands = new Dictionary<string, Action<string>>();

        public static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        // OBJECT: a name or a path ending, "(Clone)" may be left out, name#2 for the second of that name.
        public static GameObject Find(string spec)
        {
            int n = 1, hash = spec.LastIndexOf('#');
            if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out n)) spec = spec.Substring(0, hash);
            else n = 1;
            var found = Player.objects.Where(g => g.activeInHierarchy && Matches(g, spec)).ToList();
            if (found.Count < n) throw new ArgumentException("no object " + spec);
            return found[n - 1];
        }

        static bool Matches(GameObject g, string spec)
        {
            string path = Player.PathOf(g);
            return g.name == spec || g.name == spec + "(Clone)" || path.EndsWith("/" + spec) || path.EndsWith("/" + spec + "(Clone)");
        }

        public static void Execute(string line)
        {
            try { Run(line.Trim()); }
            catch (Exception e) { Debug.Log("console: " + e.Message); }
        }

        static void Run(string line)
        {
            if (line.Length == 0) return;
            int colon = line.IndexOf("://");
            if (colon > 0 && commands.TryGetValue(line.Substring(0, colon), out var scheme)) { scheme(line); return; }
            var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(w[0].Length).Trim();
            switch (w[0])
            {
                case "click":
                    Find(w[1]).SendMessage(w[2], w.Length > 3 ? string.Join(" ", w.Skip(3)) : null);
                    break;
                case "tap":
                    Find(w[1]).GetComponent<Button>().onClick.Invoke();
                    break;
                case "type":
                    Find(w[1]).GetComponent<InputField>().text = w.Length > 2 ? rest.Substring(w[1].Length).Trim() : "";
                    break;
                case "touch":
                    Touch(new Vector2(Number(w[1]), Number(w[2])), new Vector2(0, 0));
                    break;
                case "drag":
                    Touch(new Vector2(Number(w[1]), Number(w[2])), new Vector2(Number(w[3]), Number(w[4])));
                    break;
                case "mouse":
                    var at = new Vector3(Number(w[1]), Number(w[2]), 0);
                    Input.Enqueue(new Input.State { mouse = at, down = true });
                    Input.Enqueue(new Input.State { mouse = at, up = true });
                    break;
                case "scroll":
                    Input.Enqueue(new Input.State { scroll = Number(w[1]) });
                    break;
                case "focus":
                    Player.Focus(bool.Parse(w[1]));
                    break;
                case "screen":
                    foreach (var g in Player.objects.Where(g => g.transform.parent is null)) Show(g, 0);
                    break;
                default:
                    if (!commands.TryGetValue(w[0], out var command)) throw new ArgumentException("unknown command " + w[0]);
                    command(rest);
                    break;
            }
        }

        // A finger down at a point, moved by delta (when not zero), then lifted.
        static void Touch(Vector2 at, Vector2 delta)
        {
            Vector2 end = new Vector2(at.x + delta.x, at.y + delta.y);
            Input.Enqueue(new Input.State { mouse = at, down = true, touches = new[] { new UnityEngine.Touch { position = at, phase = TouchPhase.Began } } });
            if (delta.x != 0 || delta.y != 0)
                Input.Enqueue(new Input.State { mouse = end, touches = new[] { new UnityEngine.Touch { position = end, deltaPosition = delta, phase = TouchPhase.Moved } } });
            Input.Enqueue(new Input.State { mouse = end, up = true, touches = new[] { new UnityEngine.Touch { position = end, phase = TouchPhase.Ended } } });
        }

        static void Show(GameObject g, int depth)
        {
            if (!g.activeSelf) return;
            var texts = g.components.Select(c => c.ScreenText).Where(t => t != null).ToList();
            Debug.Log(new string(' ', depth * 2) + g.name + (texts.Count > 0 ? ": " + string.Join(" ", texts) : ""));
            foreach (var child in g.transform.children.ToList()) Show(child.gameObject, depth + 1);
        }
    }
}
