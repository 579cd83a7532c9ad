// Stand-in for the phone's touch screen and back button (engine stand-in): reads typed commands, one a line, and turns
// them into what Unity gives the game (Input touches and keys, and through the scene's EventSystem pointer events on
// the topmost raycast target). Each command runs the frames it needs; between commands no time passes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class TypedInput
    {
        /// <summary>
        /// Unlike a finger on a real screen, which stays down as long as it is held, a tap here
        /// always takes one press frame plus these held frames before the release, and then two
        /// more frames.
        /// </summary>
        const int TapHeldFrames = 2;
        /// <summary>
        /// A drag always crosses from start to end in this many equal steps, one per frame, so its
        /// speed is the distance over 20. For example, a 100-pixel drag moves 5 pixels a frame,
        /// where a real finger would move unevenly.
        /// </summary>
        const int DragMoveFrames = 20;
        const int DragHeldFrames = 2;
        const int PinchMoveFrames = 15;
        // Half the distance between the two fingers of a pinch when they are furthest apart, in pixels.
        const float PinchReach = 400;

        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        const string Commands = "click, set, drag, tap, pinch, key, wait, screen, tree, pause, resume, quit";

        static bool paused;
        static int pausedAtFrame;

        struct Word
        {
            public string Text;
            public int End;
        }

        // Reads commands until quit or the end of the input (which quits as Application.Quit does); the answers go to
        // the writer, the game's Debug lines to standard output.
        public static void Run(TextReader input, TextWriter output)
        {
            while (!Engine.QuitRequested)
            {
                string line = input.ReadLine();
                if (line == null)
                {
                    if (!Engine.QuitRequested)
                        Application.Quit();
                    break;
                }
                string answer = Execute(line);
                if (answer.Length > 0)
                    output.WriteLine(answer);
                output.Flush();
            }
        }

        // Runs one command and returns its answer (lines joined by "\n"; empty for a blank line or a # comment).
        public static string Execute(string command)
        {
            if (command == null)
                return "";
            string line = command.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return "";
            // A pause does not outlive an engine reset (time back to zero).
            if (paused && Time.frameCount < pausedAtFrame)
                paused = false;
            var words = Split(line);
            string verb = words[0].Text.ToLowerInvariant();
            string rest = line.Substring(words[0].End).Trim();
            if (Engine.QuitRequested && verb != "screen" && verb != "tree" && verb != "quit")
                return "error: the game has quit";
            try
            {
                switch (verb)
                {
                    case "click":
                        return Click(Unquote(rest));
                    case "set":
                        return Set(words, line);
                    case "drag":
                        return Drag(words);
                    case "tap":
                        return TapCommand(words);
                    case "pinch":
                        return Pinch(words);
                    case "key":
                        return Key(words);
                    case "wait":
                        return Wait(words);
                    case "screen":
                        return ScreenCommand();
                    case "tree":
                        return Tree(Unquote(rest));
                    case "pause":
                        return Pause();
                    case "resume":
                        return Resume();
                    case "quit":
                        Application.Quit();
                        return "quit";
                    default:
                        return "error: unknown command '" + words[0].Text + "' (commands: " + Commands + ")";
                }
            }
            catch (Exception e)
            {
                return "error: " + e.GetType().Name + ": " + e.Message.Replace("\n", " ");
            }
        }

        // Forgets a pause and every finger and key (the engine is starting anew).
        internal static void Reset()
        {
            paused = false;
            Input.Reset();
        }

        // ---- commands ----

        static string Click(string path)
        {
            string error;
            if (path.Length == 0)
                return "error: usage: click PATH";
            var go = ResolveActive(path, out error);
            if (go == null)
                return error;
            if (paused)
                return PausedError();
            Vector2 point;
            if (!ScreenPointOf(go, out point, out error))
                return error;
            string summary = Tap(point);
            var answer = "click " + PathOf(go) + " at " + Point(point) + ": " + summary;
            var notes = new List<string>();
            if (IsUI(go) && !Covers(go, lastHit))
                notes.Add("covered by " + (lastHit != null ? PathOf(lastHit) : "nothing"));
            var selectable = go.GetComponent<Selectable>();
            if (selectable != null && !selectable.IsInteractable())
                notes.Add("not interactable");
            if (notes.Count > 0)
                answer += " (" + string.Join(", ", notes.ToArray()) + ")";
            return answer;
        }

        static string Set(List<Word> words, string line)
        {
            if (words.Count < 3)
                return "error: usage: set PATH VALUE";
            string path = Unquote(words[1].Text);
            string value = Unquote(line.Substring(words[1].End).Trim());
            string error;
            var go = ResolveActive(path, out error);
            if (go == null)
                return error;
            if (paused)
                return PausedError();

            // Toggles are changed by a simulated tap, as a player would change them. Sliders and
            // input fields are instead written directly below, once they pass the interactable and
            // covered checks.
            var toggle = go.GetComponent<Toggle>();
            var slider = go.GetComponent<Slider>();
            var field = go.GetComponent<InputField>();
            if (toggle == null && slider == null && field == null)
                return "error: " + PathOf(go) + " has no Slider, Toggle or InputField";

            if (toggle != null)
            {
                bool want;
                if (!ParseBool(value, out want))
                    return "error: '" + value + "' is not true or false";
                if (toggle.isOn == want)
                    return "set " + PathOf(go) + " = " + TrueFalse(toggle.isOn) + " (already)";
                // The player taps the toggle to change it.
                Vector2 point;
                if (!ScreenPointOf(go, out point, out error))
                    return error;
                string summary = Tap(point);
                if (toggle.isOn != want)
                    return "error: " + PathOf(go) + " stayed " + TrueFalse(toggle.isOn) + "; tap at " + Point(point) + ": " + summary;
                return "set " + PathOf(go) + " = " + TrueFalse(toggle.isOn);
            }

            var selectable = slider != null ? (Selectable)slider : field;
            if (!selectable.isActiveAndEnabled || !selectable.IsInteractable())
                return "error: " + PathOf(go) + " is not interactable";
            string reach = Reachable(go);
            if (reach != null)
                return reach;

            if (slider != null)
            {
                float v;
                if (!float.TryParse(value, NumberStyles.Float, Invariant, out v))
                    return "error: '" + value + "' is not a number";
                // The value is written straight to the slider rather than by dragging its handle,
                // and the answer reads slider.value back after a frame rather than echoing the
                // typed number.
                slider.value = v;
                Frames(1);
                return "set " + PathOf(go) + " = " + Number(slider.value);
            }

            // The text is put in whole, not typed key by key, and the field never gets focus.
            // onEndEdit is then raised by hand, since in Unity setting InputField.text alone does
            // not raise it.
            field.text = value;
            field.onEndEdit.Invoke(field.text);
            Frames(1);
            return "set " + PathOf(go) + " = " + Quote(field.text);
        }

        static string Drag(List<Word> words)
        {
            float x1, y1, x2, y2;
            if (words.Count == 5 && ParseFloat(words[1].Text, out x1) && ParseFloat(words[2].Text, out y1)
                && ParseFloat(words[3].Text, out x2) && ParseFloat(words[4].Text, out y2))
            {
                if (paused)
                    return PausedError();
                var from = new Vector2(x1, y1);
                var to = new Vector2(x2, y2);
                return "drag " + Point(from) + " to " + Point(to) + ": " + DragPointer(from, to);
            }
            if (words.Count == 3)
            {
                string error;
                var fromObject = ResolveActive(Unquote(words[1].Text), out error);
                if (fromObject == null)
                    return error;
                var toObject = ResolveActive(Unquote(words[2].Text), out error);
                if (toObject == null)
                    return error;
                if (paused)
                    return PausedError();
                Vector2 from, to;
                if (!ScreenPointOf(fromObject, out from, out error) || !ScreenPointOf(toObject, out to, out error))
                    return error;
                return "drag " + PathOf(fromObject) + " " + Point(from) + " to " + PathOf(toObject) + " " + Point(to) + ": " + DragPointer(from, to);
            }
            return "error: usage: drag PATH PATH | drag X Y X Y";
        }

        static string TapCommand(List<Word> words)
        {
            float x, y;
            if (words.Count != 3 || !ParseFloat(words[1].Text, out x) || !ParseFloat(words[2].Text, out y))
                return "error: usage: tap X Y";
            if (paused)
                return PausedError();
            var point = new Vector2(x, y);
            return "tap " + Point(point) + ": " + Tap(point);
        }

        static string Pinch(List<Word> words)
        {
            float factor;
            if (words.Count != 2 || !ParseFloat(words[1].Text, out factor) || factor <= 0)
                return "error: usage: pinch FACTOR (a number above 0; above 1 moves the fingers apart)";
            if (paused)
                return PausedError();
            // A real pinch can happen anywhere and at any angle. This one always puts fingers 0
            // and 1 on a vertical line through the screen centre. For example, factor 2 starts
            // them 200 pixels above and below the centre and ends them 400 away, while factor 0.5
            // goes from 400 to 200.
            var centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            float from = factor >= 1 ? PinchReach / factor : PinchReach;
            float to = factor >= 1 ? PinchReach : PinchReach * factor;

            BeginLog();
            Input.PutFinger(0, centre + Vector2.up * from);
            Input.PutFinger(1, centre - Vector2.up * from);
            Frames(1);
            for (int i = 1; i <= PinchMoveFrames; i++)
            {
                float d = Mathf.Lerp(from, to, (float)i / PinchMoveFrames);
                Input.PutFinger(0, centre + Vector2.up * d);
                Input.PutFinger(1, centre - Vector2.up * d);
                Frames(1);
            }
            Frames(1);
            Input.LiftFinger(0);
            Input.LiftFinger(1);
            Frames(2);
            return "pinch " + Number(factor) + ": " + EndLog();
        }

        static string Key(List<Word> words)
        {
            if (words.Count != 2)
                return "error: usage: key NAME";
            KeyCode key;
            if (!ParseKey(words[1].Text, out key))
                return "error: unknown key '" + words[1].Text + "' (keys: " + string.Join(", ", Enum.GetNames(typeof(KeyCode))) + ", Back)";
            if (paused)
                return PausedError();
            Input.PressKey(key);
            Frames(1);
            Input.ReleaseKey(key);
            Frames(1);
            return "key " + key;
        }

        static string Wait(List<Word> words)
        {
            float seconds;
            if (words.Count != 2 || !ParseFloat(words[1].Text, out seconds) || seconds < 0)
                return "error: usage: wait SECONDS";
            if (paused)
                return PausedError();
            Engine.Run(seconds);
            return "waited " + Number(seconds) + " s (time " + Time.time.ToString("0.00", Invariant) + ")";
        }

        static string Pause()
        {
            if (paused)
                return "error: already paused";
            paused = true;
            pausedAtFrame = Time.frameCount;
            // Nothing here stops the engine the way a real pause would. Instead click, set, drag,
            // tap, pinch, key and wait each refuse while paused, so no frames run until resume.
            Engine.SendToAll("OnApplicationFocus", false);
            Engine.SendToAll("OnApplicationPause", true);
            return "paused";
        }

        static string Resume()
        {
            if (!paused)
                return "error: not paused";
            paused = false;
            Engine.SendToAll("OnApplicationPause", false);
            Engine.SendToAll("OnApplicationFocus", true);
            return "resumed";
        }

        // Every active Text, Button, Toggle, Slider and InputField, in hierarchy order.
        static string ScreenCommand()
        {
            var lines = new List<string>();
            foreach (var root in Engine.RootObjects)
            {
                if (root.activeInHierarchy)
                    ListScreen(root.transform, lines);
            }
            if (lines.Count == 0)
                return "(nothing on screen)";
            return string.Join("\n", lines.ToArray());
        }

        static void ListScreen(Transform t, List<string> lines)
        {
            if (!t.gameObject.activeSelf)
                return;
            foreach (var c in t.GetComponents<Behaviour>())
            {
                if (!c.isActiveAndEnabled)
                    continue;
                string path = null;
                var text = c as Text;
                var button = c as Button;
                var toggle = c as Toggle;
                var slider = c as Slider;
                var field = c as InputField;
                if (text != null)
                {
                    lines.Add("Text " + PathOf(t.gameObject) + " " + Quote(text.text));
                }
                else if (button != null)
                {
                    path = PathOf(t.gameObject);
                    var label = button.GetComponentInChildren<Text>();
                    lines.Add("Button " + path + (label != null ? " " + Quote(label.text) : "") + " " + Interactable(button));
                }
                else if (toggle != null)
                {
                    lines.Add("Toggle " + PathOf(t.gameObject) + " " + TrueFalse(toggle.isOn) + " " + Interactable(toggle));
                }
                else if (slider != null)
                {
                    lines.Add("Slider " + PathOf(t.gameObject) + " " + Number(slider.value) + " (" + Number(slider.minValue)
                        + ".." + Number(slider.maxValue) + ") " + Interactable(slider));
                }
                else if (field != null)
                {
                    lines.Add("InputField " + PathOf(t.gameObject) + " " + Quote(field.text) + " " + Interactable(field));
                }
            }
            for (int i = 0; i < t.childCount; i++)
                ListScreen(t.GetChild(i), lines);
        }

        // The active objects under a path (or under every root), indented, with their components.
        static string Tree(string path)
        {
            var lines = new List<string>();
            if (path.Length == 0)
            {
                foreach (var root in Engine.RootObjects)
                {
                    if (root.activeInHierarchy)
                        ListTree(root.transform, 0, lines);
                }
                return lines.Count > 0 ? string.Join("\n", lines.ToArray()) : "(no active objects)";
            }
            string error;
            var go = ResolveActive(path, out error);
            if (go == null)
                return error;
            ListTree(go.transform, 0, lines);
            return string.Join("\n", lines.ToArray());
        }

        static void ListTree(Transform t, int depth, List<string> lines)
        {
            if (!t.gameObject.activeSelf)
                return;
            var names = new List<string>();
            foreach (var c in t.GetComponents<Component>())
            {
                if (c.GetType() == typeof(Transform))
                    continue;
                var b = c as Behaviour;
                names.Add(c.GetType().Name + (b != null && !b.enabled ? " (off)" : ""));
            }
            string name = depth == 0 ? PathOf(t.gameObject) : t.name + SiblingSuffix(t);
            lines.Add(new string(' ', depth * 2) + name + (names.Count > 0 ? ": " + string.Join(", ", names.ToArray()) : ""));
            for (int i = 0; i < t.childCount; i++)
                ListTree(t.GetChild(i), depth + 1, lines);
        }

        // ---- pointer gestures ----

        static GameObject lastHit;

        // A press frame, the finger held for a frame or two, a release frame, then a frame for the UI to follow.
        static string Tap(Vector2 point)
        {
            BeginLog();
            // Every tap and drag uses finger 0, and a pinch uses fingers 0 and 1, so two gestures
            // never overlap the way real touches can.
            Input.PutFinger(0, point);
            Frames(1 + TapHeldFrames);
            Input.LiftFinger(0);
            Frames(2);
            return EndLog();
        }

        static string DragPointer(Vector2 from, Vector2 to)
        {
            BeginLog();
            Input.PutFinger(0, from);
            Frames(1);
            for (int i = 1; i <= DragMoveFrames; i++)
            {
                Input.PutFinger(0, Vector2.Lerp(from, to, (float)i / DragMoveFrames));
                Frames(1);
            }
            Frames(DragHeldFrames);
            Input.LiftFinger(0);
            Frames(2);
            return EndLog();
        }

        static void Frames(int count)
        {
            for (int i = 0; i < count && !Engine.QuitRequested; i++)
                Engine.Frame();
        }

        static void BeginLog()
        {
            lastHit = null;
            EventSystem.eventLog = new List<KeyValuePair<string, GameObject>>();
        }

        // What the touch hit and which objects took which pointer events; repeats in a row are counted.
        static string EndLog()
        {
            var log = EventSystem.eventLog ?? new List<KeyValuePair<string, GameObject>>();
            EventSystem.eventLog = null;

            var hits = new List<string>();
            var events = new List<string>();
            string previous = null;
            int repeat = 0;
            foreach (var entry in log)
            {
                if (entry.Key == "hit")
                {
                    if (lastHit == null)
                        lastHit = entry.Value;
                    string hitPath = entry.Value != null ? PathOf(entry.Value) : "nothing";
                    if (!hits.Contains(hitPath))
                        hits.Add(hitPath);
                    continue;
                }
                string eventLine = entry.Key + " " + PathOf(entry.Value);
                if (eventLine == previous)
                {
                    repeat++;
                    continue;
                }
                if (previous != null)
                    events.Add(previous + (repeat > 1 ? " x" + repeat : ""));
                previous = eventLine;
                repeat = 1;
            }
            if (previous != null)
                events.Add(previous + (repeat > 1 ? " x" + repeat : ""));

            if (hits.Count == 0)
                return EventSystem.current == null ? "no active EventSystem took the touch" : "nothing took the touch";
            string answer = "hit " + string.Join(" and ", hits.ToArray());
            if (events.Count > 0)
                answer += "; " + string.Join(", ", events.ToArray());
            else
                answer += "; no handler took it";
            return answer;
        }

        // ---- where objects are ----

        // The screen point of an object: a UI object's rect centre through its canvas's camera (pixels on an overlay
        // canvas), a world object's position through Camera.main.
        static bool ScreenPointOf(GameObject go, out Vector2 point, out string error)
        {
            point = Vector2.zero;
            error = null;
            CanvasUpdateRegistry.PerformLayout();
            var rt = go.transform as RectTransform;
            var canvas = rt != null ? GraphicRaycaster.CanvasOf(rt) : null;
            if (canvas != null)
            {
                var corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                Vector3 centre = (corners[0] + corners[1] + corners[2] + corners[3]) / 4f;
                var cam = GraphicRaycaster.EventCamera(canvas);
                if (cam != null && cam.WorldToScreenPoint(centre).z < 0)
                {
                    error = "error: " + PathOf(go) + " is behind its canvas's camera";
                    return false;
                }
                point = RectTransformUtility.WorldToScreenPoint(cam, centre);
            }
            else
            {
                var cam = Camera.main;
                if (cam == null)
                {
                    error = "error: no Camera.main to see " + PathOf(go) + " through";
                    return false;
                }
                Vector3 screen = cam.WorldToScreenPoint(go.transform.position);
                if (screen.z < 0)
                {
                    error = "error: " + PathOf(go) + " is behind the camera";
                    return false;
                }
                point = new Vector2(screen.x, screen.y);
            }
            if (point.x < 0 || point.y < 0 || point.x >= Screen.width || point.y >= Screen.height)
            {
                error = "error: " + PathOf(go) + " is off the screen at " + Point(point);
                return false;
            }
            return true;
        }

        static bool IsUI(GameObject go)
        {
            var rt = go.transform as RectTransform;
            return rt != null && GraphicRaycaster.CanvasOf(rt) != null;
        }

        // Whether a touch on `hit` lands on `target` (the object itself or something inside it).
        static bool Covers(GameObject target, GameObject hit)
        {
            for (var t = hit != null ? hit.transform : null; t != null; t = t.parent)
            {
                if (t.gameObject == target)
                    return true;
            }
            return false;
        }

        // Null when a touch at the object's centre reaches it, else the error line naming what is on top.
        static string Reachable(GameObject go)
        {
            Vector2 point;
            string error;
            if (!ScreenPointOf(go, out point, out error))
                return error;
            var top = GraphicRaycaster.RaycastTop(point).gameObject;
            if (Covers(go, top))
                return null;
            return "error: " + PathOf(go) + " is covered by " + (top != null ? PathOf(top) : "nothing (no raycast target there)");
        }

        // ---- paths ----

        static GameObject ResolveActive(string path, out string error)
        {
            error = null;
            var go = Resolve(path);
            if (go == null)
            {
                error = "error: no object at '" + path + "'";
                return null;
            }
            if (!go.activeInHierarchy)
            {
                error = "error: " + PathOf(go) + " is not active";
                return null;
            }
            return go;
        }

        // A path of names from a scene root; among siblings of the same name an active one is preferred, and
        // "Name[2]" picks the third sibling of that name.
        static GameObject Resolve(string path)
        {
            var parts = new List<string>();
            foreach (var p in path.Split('/'))
            {
                if (p.Length > 0)
                    parts.Add(p);
            }
            if (parts.Count == 0)
                return null;
            var roots = new List<Transform>();
            foreach (var root in Engine.RootObjects)
                roots.Add(root.transform);
            var found = Find(roots, parts, 0);
            return found != null ? found.gameObject : null;
        }

        static Transform Find(List<Transform> siblings, List<string> parts, int index)
        {
            foreach (var t in Match(siblings, parts[index]))
            {
                if (index == parts.Count - 1)
                    return t;
                var children = new List<Transform>();
                for (int i = 0; i < t.childCount; i++)
                    children.Add(t.GetChild(i));
                var found = Find(children, parts, index + 1);
                if (found != null)
                    return found;
            }
            return null;
        }

        static List<Transform> Match(List<Transform> siblings, string part)
        {
            var active = new List<Transform>();
            var inactive = new List<Transform>();
            foreach (var t in siblings)
            {
                if (t.name == part)
                    (t.gameObject.activeSelf ? active : inactive).Add(t);
            }
            active.AddRange(inactive);
            if (active.Count > 0)
                return active;

            int open = part.LastIndexOf('[');
            int index;
            if (open > 0 && part.EndsWith("]")
                && int.TryParse(part.Substring(open + 1, part.Length - open - 2), NumberStyles.None, Invariant, out index))
            {
                string name = part.Substring(0, open);
                var same = siblings.FindAll(t => t.name == name);
                if (index < same.Count)
                    active.Add(same[index]);
            }
            return active;
        }

        static List<Transform> Siblings(Transform t)
        {
            var list = new List<Transform>();
            if (t.parent != null)
            {
                for (int i = 0; i < t.parent.childCount; i++)
                    list.Add(t.parent.GetChild(i));
            }
            else
            {
                foreach (var root in Engine.RootObjects)
                    list.Add(root.transform);
            }
            return list;
        }

        // "[k]" when siblings share the name, so that the path picks this one.
        static string SiblingSuffix(Transform t)
        {
            var same = Siblings(t).FindAll(s => s.name == t.name);
            if (same.Count < 2)
                return "";
            return "[" + same.IndexOf(t) + "]";
        }

        static string PathOf(GameObject go)
        {
            if (go == null)
                return "(destroyed)";
            var parts = new List<string>();
            for (var t = go.transform; t != null; t = t.parent)
                parts.Add(t.name + SiblingSuffix(t));
            parts.Reverse();
            return string.Join("/", parts.ToArray());
        }

        // ---- words and numbers ----

        static List<Word> Split(string line)
        {
            var words = new List<Word>();
            int i = 0;
            while (i < line.Length)
            {
                while (i < line.Length && char.IsWhiteSpace(line[i]))
                    i++;
                if (i >= line.Length)
                    break;
                int start = i;
                if (line[i] == '"')
                {
                    i++;
                    while (i < line.Length && line[i] != '"')
                        i++;
                    if (i < line.Length)
                        i++;
                }
                else
                {
                    while (i < line.Length && !char.IsWhiteSpace(line[i]))
                        i++;
                }
                var w = new Word();
                w.Text = line.Substring(start, i - start);
                w.End = i;
                words.Add(w);
            }
            return words;
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                return s.Substring(1, s.Length - 2);
            return s;
        }

        static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s ?? "")
            {
                if (c == '"' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c == '\n')
                    sb.Append("\\n");
                else if (c != '\r')
                    sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        static bool ParseFloat(string s, out float value)
        {
            return float.TryParse(s, NumberStyles.Float, Invariant, out value);
        }

        static bool ParseBool(string s, out bool value)
        {
            switch (s.ToLowerInvariant())
            {
                case "true":
                case "on":
                case "1":
                    value = true;
                    return true;
                case "false":
                case "off":
                case "0":
                    value = false;
                    return true;
            }
            value = false;
            return false;
        }

        static bool ParseKey(string s, out KeyCode key)
        {
            if (string.Equals(s, "Back", StringComparison.OrdinalIgnoreCase))
            {
                key = KeyCode.Escape;
                return true;
            }
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
            {
                if (string.Equals(k.ToString(), s, StringComparison.OrdinalIgnoreCase))
                {
                    key = k;
                    return true;
                }
            }
            key = default(KeyCode);
            return false;
        }

        static string Number(float v)
        {
            return v.ToString("0.###", Invariant);
        }

        static string Point(Vector2 p)
        {
            return "(" + p.x.ToString("0.#", Invariant) + ", " + p.y.ToString("0.#", Invariant) + ")";
        }

        static string TrueFalse(bool on)
        {
            return on ? "true" : "false";
        }

        static string Interactable(Selectable s)
        {
            return s.IsInteractable() ? "interactable" : "not interactable";
        }

        static string PausedError()
        {
            return "error: the game is paused (resume first)";
        }
    }
}
