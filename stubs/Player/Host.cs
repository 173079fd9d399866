// Stand-in for the host (Unity's player): opens the first scene (one GameObject carrying the game's `start`),
// runs frames and carries out the typed commands of the README. The tests drive the game through it too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using ZENLANIX;
using ZENLANIX.UI;
using ZENLANIX.State;

namespace Player
{
    public class Host
    {
        public void Boot()
        {
            EngineLoop.RegisterFirstScene(() => new GameObject("start").AddComponent<start>());
            EngineLoop.OpenFirstScene();
            EngineLoop.RunFrame();
        }

        public bool quit { get { return EngineLoop.quitRequested; } }

        // Runs one command line; answers what it prints.
        public string Execute(string line)
        {
            var a = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return "";
            try
            {
                switch (a[0])
                {
                    case "screens": return Screens();
                    case "states": return States();
                    case "click": return Click(a[1], a.Length > 2 ? int.Parse(a[2]) : 1);
                    case "type":
                        // type <id> [n] <text>: a number before the text picks the n-th input with that id
                        var t = a.Length > 2 ? a[2].Split(new[] { ' ' }, 2) : new[] { "" };
                        int n;
                        return t.Length > 1 && int.TryParse(t[0], out n) ? Type(a[1], t[1], n) : Type(a[1], a.Length > 2 ? a[2] : "");
                    case "drag":
                        var d = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        return Drag(d[1], float.Parse(d[2]), float.Parse(d[3]));
                    case "key": Input.SimulateKey(a[1] == "escape" ? KeyCode.Escape : (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); Wait(0.1f); return "";
                    case "pause": EngineLoop.SendApplicationPause(true); Wait(0.1f); return "paused";
                    case "resume": EngineLoop.SendApplicationPause(false); Wait(0.1f); return "resumed";
                    case "wait": Wait(float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture)); return "";
                    case "quit": EngineLoop.quitRequested = true; return "";
                    default: return "unknown command: " + a[0];
                }
            }
            catch (IndexOutOfRangeException) { return "usage: " + a[0] + " needs more arguments"; }
            catch (FormatException) { return "usage: " + a[0] + ": a number was expected"; }
            catch (Exception e) { return "error: " + e.Message; }
        }

        public void Wait(float seconds) { EngineLoop.RunFor(seconds); }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        // Active screens, top first (highest group, top of each group's stack first).
        public IEnumerable<UIScreen> ActiveScreens()
        {
            var groups = (List<Stack<UIScreen>>)Field(Facade.Instance.screensManager, "screens_");
            for (int g = groups.Count - 1; g >= 0; g--)
                if (groups[g] != null)
                    foreach (var s in groups[g])
                        if (s != null && s.gameObject.activeInHierarchy) yield return s;
        }

        public string States()
        {
            var sm = Facade.Instance.stateManager;
            var stack = ((Stack<GameState>)Field(sm, "stateStack_")).Select(s => s.id);
            var statics = ((List<GameState>)Field(sm, "activeStates_")).Select(s => s.id);
            return "stack: " + string.Join(", ", stack) + "\nstatic: " + string.Join(", ", statics);
        }

        public string Screens()
        {
            var sb = new StringBuilder();
            foreach (var s in ActiveScreens()) Print(sb, s.transform, 0);
            return sb.ToString().TrimEnd();
        }

        static void Print(StringBuilder sb, Transform t, int depth)
        {
            if (!t.gameObject.activeSelf) return;
            var node = t.GetComponent<UINode>();
            if (node != null)
            {
                sb.Append(new string(' ', depth * 2)).Append(string.IsNullOrEmpty(node.id) ? t.gameObject.name : node.id)
                  .Append(" (").Append(node.GetType().Name).Append(')').Append(Shows(node)).Append('\n');
                depth++;
            }
            for (int i = 0; i < t.childCount; i++) Print(sb, t.GetChild(i), depth);
        }

        static string Shows(UINode node)
        {
            var input = node.GetComponent<UIInput>();
            if (input != null) return (node is UILabel ? " \"" + ((UILabel)node).text + "\"" : "") + " input=\"" + input.value + "\"";
            var label = node as UILabel;
            if (label != null) return " \"" + label.text + "\"";
            var check = node as UICheckBox;
            if (check != null) return " checked=" + check.isChecked;
            var sprite = node as UISprite;
            if (sprite != null) return " sprite=" + (sprite.sprite != null ? sprite.sprite.name : "");
            var tex = node as UITexture;
            if (tex != null) return " texture=" + (tex.texture != null ? tex.texture.name : "");
            var bar = node as UIProgressBar;
            if (bar != null) return " value=" + bar.sliderValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            return "";
        }

        UINode Find(string id, int n)
        {
            int seen = 0;
            foreach (var s in ActiveScreens())
                foreach (var node in s.GetComponentsInChildren<UINode>())
                    if (node.id == id && node.gameObject.activeInHierarchy && ++seen == n) return node;
            return null;
        }

        Vector3 ScreenPoint(UINode node)
        {
            var cam = Facade.Instance.screensManager.camera.camera;
            var col = node.GetComponent<BoxCollider2D>();
            if (col != null) return cam.WorldToScreenPoint(col.bounds.center);
            Vector2 c = UIMath.PixelToUnit(node.frameSize); c.Scale(UIMath.Center - node.pivot); c.y *= -1f;
            return cam.WorldToScreenPoint(node.transform.TransformPoint(c));
        }

        public string Click(string id, int n)
        {
            var node = Find(id, n);
            if (node == null) return "no active node " + id;
            var p = ScreenPoint(node);
            Input.SimulateMouse(p, true); EngineLoop.RunFrame();
            Input.SimulateMouse(p, false); EngineLoop.RunFrame();
            Wait(0.2f);
            return "clicked " + id;
        }

        public string Drag(string id, float dx, float dy)
        {
            var node = Find(id, 1);
            if (node == null) return "no active node " + id;
            var p = ScreenPoint(node);
            Input.SimulateMouse(p, true); EngineLoop.RunFrame();
            for (int i = 1; i <= 10; i++) { Input.SimulateMouse(p + new Vector3(dx * i / 10, dy * i / 10, 0), true); EngineLoop.RunFrame(); }
            Input.SimulateMouse(p + new Vector3(dx, dy, 0), false); EngineLoop.RunFrame();
            Wait(0.2f);
            return "dragged " + id;
        }

        public string Type(string id, string text, int n = 1)
        {
            var node = Find(id, n);
            var input = node == null ? null : node.GetComponent<UIInput>();
            if (input == null) return "no active input " + id;
            input.Submit(text);
            Wait(0.2f);
            return "typed " + id;
        }
    }
}
