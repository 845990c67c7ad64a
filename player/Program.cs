// The host's part: registers the scenes, runs frames and takes keys and clicks from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Evrotra.Sonanoka.Player
{
    /// <summary>
    /// Reads one command per line: key, hold, wait, click, type, point, drag or show.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument, the scene "ChartSelector２" is loaded. Each line of standard input
            // is then run in turn until the input ends.
            Start(args.Length > 0 ? args[0] : "ChartSelector２");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Run(line);
            }
        }

        /// <summary>Registers the three scenes and loads the first one.</summary>
        public static void Start(string scene)
        {
            // Reset clears any earlier scenes, clocks and keys before the three builders are
            // registered. The frame run after LoadScene sends Start to the new scene's behaviours.
            Engine.Reset();
            SceneManager.Register("ChartSelector２", Scenes.ChartSelector);
            SceneManager.Register("Game", Scenes.Game);
            SceneManager.Register("Editor", Scenes.Editor);
            SceneManager.LoadScene(scene);
            Engine.Frame();
        }

        public static void Run(string line)
        {
            // Splitting drops runs of spaces, so an empty or blank line runs no frame.
            var w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            // Keys are joined by '+' and parsed without regard to case. So "key leftshift+a" puts
            // LeftShift and A down together for the next frame.
            if (w[0] == "key" || w[0] == "hold")
                foreach (var k in w[1].Split('+')) Input.Down.Add(Enum.Parse<KeyCode>(k, true));
            // Held keeps the keys for GetKey over every waiting frame, while Down is emptied at
            // the end of the first.
            if (w[0] == "hold")
                Input.Held.UnionWith(Input.Down);
            // wait S and hold K S run frames for S seconds.
            if (w[0] == "wait" || w[0] == "hold")
                for (int i = 1; i < Math.Round(Num(w[w.Length - 1]) * 60); i++) Engine.Frame();
            // The loop runs round(S × 60) - 1 frames and this line one more: "wait 0.5" gives 29 +
            // 1 = 30 frames, half a second at 60 a second. The command itself runs inside this
            // last frame, after Start and before Update.
            Engine.Frame(() => Command(w, line.Trim()));
            // Held keys stay down until after that last frame and are then all let go.
            Input.Held.Clear();
        }

        // Runs within the frame, as the engine's event system does.
        static void Command(string[] w, string line)
        {
            // Any exception from a command is printed as the command's word and the message, and
            // the next line is read as usual.
            try
            {
                switch (w[0])
                {
                    case "key":
                    case "hold":
                    case "wait":
                        break;
                    case "click":
                        Click(w[1]);
                        break;
                    case "type":
                        var field = Named<InputField>(w[1]);
                        // Everything after the field's name, trimmed, becomes the text, inner
                        // spaces included. For "type Title a b", IndexOf finds "Title" at 5, and 5
                        // + 5 = 10 leaves " a b", trimmed to "a b". Then onEndEdit fires as if
                        // editing had ended.
                        field.text = line.Substring(line.IndexOf(w[1], 4) + w[1].Length).Trim();
                        field.onEndEdit.Invoke(field.text);
                        break;
                    case "point":
                        var p = new Vector2(Num(w[1]), Num(w[2]));
                        // A fourth word names the mouse button, without regard to case; with none,
                        // the button is Left.
                        var button = w.Length > 3 ? Enum.Parse<PointerEventData.InputButton>(w[3], true) : PointerEventData.InputButton.Left;
                        // Only the topmost click handler at the point gets the event. With none,
                        // the line does nothing.
                        Handler<IPointerClickHandler>(p)?.OnPointerClick(new PointerEventData { position = p, pressPosition = p, button = button });
                        break;
                    case "drag":
                        Drag(new Vector2(Num(w[1]), Num(w[2])), new Vector2(Num(w[3]), Num(w[4])));
                        break;
                    case "show":
                        Show(w.Length > 1 ? w[1] : null);
                        break;
                    default:
                        Console.WriteLine("unknown command: " + w[0]);
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(w[0] + ": " + e.Message);
            }
        }

        /// <summary>
        /// Invariant culture, so "0.5" reads the same in every locale.
        /// </summary>
        static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>The first active object of that name holding a T, or null.</summary>
        public static T Find<T>(string name) where T : Component
        {
            // Only objects active in the hierarchy are searched. The first with the name that also
            // holds a T wins, so a same-named object without a T is passed over.
            return Engine.Objects().Where(g => g.name == name).Select(g => g.GetComponent<T>()).FirstOrDefault(x => x != null);
        }

        static T Named<T>(string name) where T : Component
        {
            var c = Find<T>(name);
            // This message is what Command prints for a missing control.
            if (c == null) throw new ArgumentException("no active " + typeof(T).Name + " named " + name);
            return c;
        }

        static void Click(string name)
        {
            // A toggle of the name is looked for before a button. With neither, Named throws.
            var toggle = Find<Toggle>(name);
            if (toggle == null)
            {
                Named<Button>(name).onClick.Invoke();
                return;
            }
            // Toggles of one group: the clicked one goes on and the others off.
            if (toggle.group == null)
            {
                toggle.isOn = !toggle.isOn;
                return;
            }
            // Engine.All takes inactive objects too, so hidden toggles of the group are turned off
            // as well. The clicked toggle goes on even if it already was.
            foreach (var t in Engine.All().Select(g => g.GetComponent<Toggle>()).Where(t => t != null && t != toggle && t.group == toggle.group))
                t.isOn = false;
            toggle.isOn = true;
        }

        /// <summary>The topmost active handler whose rect holds the point: later in the tree is drawn on top.</summary>
        static T Handler<T>(Vector2 p) where T : class
        {
            // Objects lists parents before children and siblings in order, so the last match is a
            // child over its parent or a later sibling over an earlier one. T is only known to be
            // a class, so it is cast through object to reach the component's RectTransform.
            return Engine.Objects().Select(g => g.GetComponent<T>())
                .Where(h => h != null && Holds(((Component)(object)h).GetComponent<RectTransform>(), p)).LastOrDefault();
        }

        static bool Holds(RectTransform r, Vector2 p)
        {
            if (r == null) return false;
            // With the pivot at the bottom left, as Place sets it, rect starts at (0, 0). So a 100
            // by 30 object at world (10, 20) holds points from (10, 20) to (110, 50).
            var rect = r.rect;
            rect.x += r.position.x;
            rect.y += r.position.y;
            return rect.Contains(p);
        }

        static void Drag(Vector2 from, Vector2 to)
        {
            // A begin-drag handler at the start point is preferred over a plain drag handler. With
            // neither, nothing happens.
            var target = (Component)(object)Handler<IBeginDragHandler>(from) ?? (Component)(object)Handler<IDragHandler>(from);
            if (target == null) return;
            var e = new PointerEventData { pressPosition = from, position = from };
            (target as IBeginDragHandler)?.OnBeginDrag(e);
            // Begin, one drag and end all get the same event within this frame. The single drag
            // jumps straight from the start point to the end point.
            e.dragging = true;
            e.position = to;
            (target as IDragHandler)?.OnDrag(e);
            (target as IEndDragHandler)?.OnEndDrag(e);
        }

        static void Show(string name)
        {
            // With no name, the active roots are shown. With a name, each active object of that
            // name is shown with its subtree.
            var roots = name == null ? Engine.All().Where(g => g.transform.parent == null) : Engine.All().Where(g => g.name == name);
            foreach (var g in roots.Where(g => g.activeInHierarchy).ToList())
                Show(g, 0);
        }

        static void Show(GameObject g, int depth)
        {
            var p = g.transform.position;
            // Each line holds two spaces of indent per depth, the name and the world position to
            // at most two decimals, as in "  Cursor (0, 0) [2x200]".
            var s = new List<string> { new string(' ', depth * 2) + g.name, string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", p.x, p.y) };
            var rt = g.GetComponent<RectTransform>();
            // The size is shown only when nonzero, so zero-size objects such as DragPanel print
            // none.
            if (rt != null && (rt.sizeDelta.x != 0 || rt.sizeDelta.y != 0)) s.Add(string.Format(CultureInfo.InvariantCulture, "[{0:0.##}x{1:0.##}]", rt.sizeDelta.x, rt.sizeDelta.y));
            var text = g.GetComponent<Text>()?.text ?? g.GetComponent<InputField>()?.text;
            // Carriage returns are dropped and newlines written as \n, so each object stays on one
            // line.
            if (!string.IsNullOrEmpty(text)) s.Add("\"" + text.Replace("\r", "").Replace("\n", "\\n") + "\"");
            var graphic = g.GetComponent<Graphic>();
            // A colour is printed for images and other graphics, but not for text.
            if (graphic != null && !(graphic is Text)) s.Add(graphic.color.ToString());
            var toggle = g.GetComponent<Toggle>();
            if (toggle != null) s.Add("isOn=" + toggle.isOn);
            if (g.GetComponent<EditorEvent>()?.IsSelected == true) s.Add("selected");
            var group = g.GetComponent<CanvasGroup>();
            if (group != null) s.Add("alpha=" + group.alpha);
            Console.WriteLine(string.Join(" ", s));
            // The parent is active here, so activeSelf decides whether a child is active in the
            // hierarchy.
            foreach (Transform c in g.transform)
                if (c.gameObject.activeSelf) Show(c.gameObject, depth + 1);
        }
    }
}
