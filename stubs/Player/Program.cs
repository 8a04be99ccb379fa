// The host's part: a console program that plays the engine's role. It loads the first scene, runs frames on a
// virtual clock and reads commands from standard input: frames N, wait S, click PATH, tree, quit.
using System;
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
                case "tree":
                    Console.Write(Tree());
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown command: " + verb + " (frames N, wait S, click PATH, tree, quit)");
                    break;
            }
            return true;
        }

        /// <summary>A pointer click on the active object at PATH: UI handlers get the pointer events; a world object gets
        /// OnMouseDown/OnMouseUp through the camera and a raycast. Two frames run.</summary>
        public static void Click(string path)
        {
            GameObject target = GameObject.Find(path);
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
            GameObject hitObject = target;
            if (Camera.main != null)
            {
                Vector3 screen = Camera.main.WorldToScreenPoint(target.transform.position);
                Input.SetMousePosition(screen);
                RaycastHit hit;
                if (Physics.Raycast(Camera.main.ScreenPointToRay(screen), out hit))
                    hitObject = hit.collider.gameObject;
            }
            Input.SetMouseButton(0, true);
            hitObject.SendMessage("OnMouseDown");
            EngineHost.Frames(1, FrameTime);
            Input.SetMouseButton(0, false);
            hitObject.SendMessage("OnMouseUp");
            hitObject.SendMessage("OnMouseUpAsButton");
            EngineHost.Frames(1, FrameTime);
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
