// The host's part: a console program that plays the engine's role. It loads the first scene, runs frames on a
// virtual clock and reads commands from standard input: frames N, wait S, click PATH, tree, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        public const float FrameTime = 1f / 30f;

        public static int Main(string[] args)
        {
            SceneTable.Register();
            EngineHost.Start(SceneTable.FirstScene);
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try
                {
                    if (!Run(line.Trim()))
                        break;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e);
                }
            }
            return 0;
        }

        /// <summary>Runs one command; false when the player should stop.</summary>
        public static bool Run(string command)
        {
            if (command.Length == 0 || command.StartsWith("#"))
                return true;
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space);
            string arg = space < 0 ? "" : command.Substring(space + 1).Trim();
            switch (verb)
            {
                case "frames":
                    EngineHost.Frames(int.Parse(arg), FrameTime);
                    break;
                case "wait":
                    EngineHost.Wait(float.Parse(arg, CultureInfo.InvariantCulture), FrameTime);
                    break;
                case "click":
                    Click(arg);
                    break;
                case "hold":
                    int at = arg.IndexOf(' ');
                    Click(arg.Substring(at + 1).Trim(), float.Parse(arg.Substring(0, at), CultureInfo.InvariantCulture));
                    break;
                case "tap":
                    string[] xy = arg.Split(' ');
                    Tap(new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0f));
                    break;
                case "rtap":
                    string[] rxy = arg.Split(' ');
                    RightTap(new Vector3(float.Parse(rxy[0], CultureInfo.InvariantCulture), float.Parse(rxy[1], CultureInfo.InvariantCulture), 0f));
                    break;
                case "gui":
                    int sep = arg.IndexOf(' ');
                    PressGui(arg.Substring(0, sep), arg.Substring(sep + 1));
                    break;
                case "inspect":
                    string[] set = arg.Split(' ', 4);
                    Inspect(set[0], set[1], set[2], set[3]);
                    break;
                case "type":
                    int gap = arg.IndexOf(' ');
                    Type(gap < 0 ? arg : arg.Substring(0, gap), gap < 0 ? "" : arg.Substring(gap + 1));
                    break;
                case "drag":
                    string[] ends = arg.Split(' ');
                    Drag(ends[0], ends[ends.Length - 1]);
                    break;
                case "tree":
                    Console.Write(Tree());
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown command: " + verb + " (frames N, wait S, click PATH, hold S PATH, tap X Y, rtap X Y, drag PATH PATH, type PATH TEXT, gui PATH LABEL, inspect PATH COMPONENT FIELD VALUE, tree, quit)");
                    break;
            }
            return true;
        }

        /// <summary>A pointer click on the active object at PATH: UI handlers get the pointer events; a world object gets
        /// OnMouseDown/OnMouseUp through the camera and a raycast. Two frames run. A press on a world object may be held
        /// for some seconds (a long press).</summary>
        public static void Click(string path, float hold = 0f)
        {
            GameObject target = Find(path);
            if (target == null)
            {
                Console.WriteLine("click: no active object at " + path);
                return;
            }
            IPointerClickHandler[] clicks = target.GetComponents<IPointerClickHandler>();
            IPointerDownHandler[] downs = target.GetComponents<IPointerDownHandler>();
            IPointerUpHandler[] ups = target.GetComponents<IPointerUpHandler>();
            if (clicks.Length + downs.Length + ups.Length > 0)
            {
                PointerEventData data = new PointerEventData(EventSystem.current);
                data.position = Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(target.transform.position) : Vector2.zero;
                foreach (IPointerDownHandler h in downs)
                    h.OnPointerDown(data);
                foreach (IPointerUpHandler h in ups)
                    h.OnPointerUp(data);
                foreach (IPointerClickHandler h in clicks)
                    h.OnPointerClick(data);
                EngineHost.Frames(2, FrameTime);
                return;
            }
            // A world object: a tap at its place on the screen. A full-screen UI object (a stretched RectTransform,
            // such as a touch catcher) is the UI under the pointer and gets the UI pointer events; the collider hit by
            // the camera's ray gets OnMouseDown/OnMouseUp. The press lasts a frame; the mouse button is released a
            // frame before the UI lets go, and its release is seen again in the frame the UI lets go.
            Vector3 screen = Vector3.zero;
            if (Camera.main != null)
            {
                // A map object stands at a corner of its footprint on the grid: the tap goes to the footprint's middle.
                MapObjView mapObj = target.GetComponent<MapObjView>();
                Vector3 place = mapObj != null && mapObj.Avatar != null ? mapObj.CenterPosition : target.transform.position;
                screen = Camera.main.WorldToScreenPoint(place);
            }
            Tap(screen, target, hold);
        }

        /// <summary>A tap at a point of the screen (pixels from the bottom left), held for some seconds for a long press:
        /// the full-screen UI gets the UI pointer events and the collider hit by the camera's ray (else the object given)
        /// gets OnMouseDown/OnMouseUp.</summary>
        public static void Tap(Vector3 screen, GameObject hitObject = null, float hold = 0f)
        {
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            if (Camera.main != null)
            {
                Input.SetMousePosition(screen);
                pointer.position = screen;
                RaycastHit hit;
                if (Physics.Raycast(Camera.main.ScreenPointToRay(screen), out hit))
                    hitObject = hit.collider.gameObject;
            }
            GameObject screenUi = FullScreenUi();
            if (screenUi != null)
                foreach (IPointerDownHandler h in screenUi.GetComponents<IPointerDownHandler>())
                    h.OnPointerDown(pointer);
            Input.SetMouseButton(0, true);
            hitObject?.SendMessage("OnMouseDown");
            EngineHost.Frames(1, FrameTime);
            if (hold > 0f)
                EngineHost.Wait(hold, FrameTime);
            Input.SetMouseButton(0, false);
            EngineHost.Frames(1, FrameTime);
            if (screenUi != null)
            {
                foreach (IPointerUpHandler h in screenUi.GetComponents<IPointerUpHandler>())
                    h.OnPointerUp(pointer);
                foreach (IPointerClickHandler h in screenUi.GetComponents<IPointerClickHandler>())
                    h.OnPointerClick(pointer);
                Input.SetMouseButton(0, true);
                Input.SetMouseButton(0, false);
            }
            hitObject?.SendMessage("OnMouseUp");
            hitObject?.SendMessage("OnMouseUpAsButton");
            EngineHost.Frames(2, FrameTime);
        }

        /// <summary>A right-button press at a point of the screen (pixels from the bottom left) for a frame; no UI events
        /// (the editor tools paint with it).</summary>
        public static void RightTap(Vector3 screen)
        {
            Input.SetMousePosition(screen);
            Input.SetMouseButton(1, true);
            EngineHost.Frames(1, FrameTime);
            Input.SetMouseButton(1, false);
            EngineHost.Frames(1, FrameTime);
        }

        /// <summary>Presses the button labelled LABEL that the OnGUI of the object at PATH draws; a frame runs.</summary>
        public static void PressGui(string path, string label)
        {
            GameObject target = Find(path);
            if (target == null)
            {
                Console.WriteLine("gui: no active object at " + path);
                return;
            }
            GUI.Press(target, label);
            EngineHost.Frames(1, FrameTime);
        }

        /// <summary>Sets a field (private serialized ones too) of a component of the object at PATH, as the editor's
        /// inspector does while the game runs; the value is read as the field's type (bool, number, text).</summary>
        public static void Inspect(string path, string component, string field, string value)
        {
            GameObject target = Find(path);
            Component c = target != null ? target.GetComponent(component) : null;
            System.Reflection.FieldInfo f = null;
            for (Type t = c?.GetType(); f == null && t != null; t = t.BaseType)
                f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f == null)
            {
                Console.WriteLine("inspect: no field " + component + "." + field + " at " + path);
                return;
            }
            f.SetValue(c, Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture));
        }

        /// <summary>A drag with the mouse from the active object at FROM to the one at TO, over a few frames: the mouse
        /// button is held while the pointer moves; FROM's UI drag handlers (or else the full-screen UI under the pointer)
        /// get the pointer and drag events.</summary>
        public static void Drag(string from, string to)
        {
            GameObject a = Find(from);
            GameObject b = Find(to);
            if (a == null || b == null)
            {
                Console.WriteLine("drag: no active object at " + (a == null ? from : to));
                return;
            }
            Vector3 start = ScreenPoint(a);
            Vector3 end = ScreenPoint(b);
            GameObject ui = a.GetComponent<IBeginDragHandler>() != null || a.GetComponent<IPointerDownHandler>() != null ? a : FullScreenUi();
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            pointer.position = start;
            Input.SetMousePosition(start);
            Input.SetMouseButton(0, true);
            if (ui != null)
            {
                foreach (IPointerDownHandler h in ui.GetComponents<IPointerDownHandler>())
                    h.OnPointerDown(pointer);
                foreach (IBeginDragHandler h in ui.GetComponents<IBeginDragHandler>())
                    h.OnBeginDrag(pointer);
            }
            EngineHost.Frames(1, FrameTime);
            const int steps = 6;
            for (int i = 1; i <= steps; i++)
            {
                Vector3 at = start + (end - start) * ((float)i / steps);
                Input.SetMousePosition(at);
                pointer.position = at;
                if (ui != null)
                    foreach (IDragHandler h in ui.GetComponents<IDragHandler>())
                        h.OnDrag(pointer);
                EngineHost.Frames(1, FrameTime);
            }
            Input.SetMouseButton(0, false);
            if (ui != null)
            {
                foreach (IEndDragHandler h in ui.GetComponents<IEndDragHandler>())
                    h.OnEndDrag(pointer);
                foreach (IPointerUpHandler h in ui.GetComponents<IPointerUpHandler>())
                    h.OnPointerUp(pointer);
            }
            EngineHost.Frames(2, FrameTime);
        }

        /// <summary>The active object at PATH (names separated by '/'); a name may end in [i] for the i-th active object
        /// of that name among its siblings (copies of a list's item share its name), [0] being the first.</summary>
        public static GameObject Find(string path)
        {
            if (path.IndexOf('[') < 0)
                return GameObject.Find(path);
            List<Transform> level = new List<Transform>();
            foreach (GameObject root in EngineHost.RootObjects())
                level.Add(root.transform);
            Transform found = null;
            foreach (string part in path.Trim('/').Split('/'))
            {
                // A bracket that holds no number is part of the name, as in the match-3 cells' "cell[2,3]".
                int open = part.IndexOf('[');
                int index = 0;
                string name = open >= 0 && int.TryParse(part.Substring(open + 1).TrimEnd(']'), out index) ? part.Substring(0, open) : part;
                found = null;
                foreach (Transform t in level)
                    if (t.name == name && t.gameObject.activeSelf && index-- == 0)
                    {
                        found = t;
                        break;
                    }
                if (found == null)
                    return null;
                level.Clear();
                for (int i = 0; i < found.childCount; i++)
                    level.Add(found.GetChild(i));
            }
            return found.gameObject;
        }

        /// <summary>Types TEXT into the input field at PATH: the field takes the focus, each character goes through the
        /// field's check (onValidateInput) and the edit ends (onEndEdit). On an object without one, TEXT replaces the text
        /// of the first text field its OnGUI draws.</summary>
        public static void Type(string path, string text)
        {
            GameObject target = Find(path);
            InputField field = target != null ? target.GetComponent<InputField>() : null;
            if (field == null && target != null)
            {
                GUI.Type(target, text);
                EngineHost.Frames(1, FrameTime);
                return;
            }
            if (field == null)
            {
                Console.WriteLine("type: no active input field at " + path);
                return;
            }
            field.ActivateInputField();
            foreach (char c in text)
                field.TypeChar(c);
            field.DeactivateInputField();
            EngineHost.Frames(2, FrameTime);
        }

        /// <summary>Where an object is on the screen: on an unscaled (overlay) canvas its position is in screen pixels;
        /// a world object's, or one on a canvas scaled into the world, goes through the camera.</summary>
        private static Vector3 ScreenPoint(GameObject go)
        {
            Canvas canvas = go.GetComponentInParent<Canvas>();
            if (Camera.main == null || (canvas != null && canvas.transform.lossyScale == Vector3.one))
                return go.transform.position;
            return Camera.main.WorldToScreenPoint(go.transform.position);
        }

        /// <summary>The last active UI object stretched over the whole screen that takes pointer events.</summary>
        private static GameObject FullScreenUi()
        {
            GameObject found = null;
            foreach (GameObject root in EngineHost.RootObjects())
                foreach (RectTransform rt in root.GetComponentsInChildren<RectTransform>(false))
                    if (rt.anchorMin == Vector2.zero && rt.anchorMax == Vector2.one && rt.GetComponent<IPointerDownHandler>() != null)
                        found = rt.gameObject;
            return found;
        }

        /// <summary>The active objects of the loaded scenes, one a line, indented by depth, with each Text's text.</summary>
        public static string Tree()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject root in EngineHost.RootObjects())
                Print(root.transform, 0, sb);
            return sb.ToString();
        }

        private static void Print(Transform t, int depth, StringBuilder sb)
        {
            if (!t.gameObject.activeSelf)
                return;
            sb.Append(' ', depth * 2).Append(t.name);
            Text text = t.GetComponent<Text>();
            if (text != null && text.enabled)
                sb.Append(" \"").Append((text.text ?? "").Replace("\n", "\\n")).Append('"');
            sb.AppendLine();
            for (int i = 0; i < t.childCount; i++)
                Print(t.GetChild(i), depth + 1, sb);
        }
    }
}
