// Stand-in for the Unity engine: the frame loop, the script life cycle and the scene table that the host (stubs/Player, tests) drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class Invocation
        {
            public readonly string Method;
            public float Due;
            public readonly float Repeat;

            public Invocation(string method, float due, float repeat)
            {
                Method = method;
                Due = due;
                Repeat = repeat;
            }
        }

        private sealed class BuildContext
        {
            public readonly bool IsAsset;
            public readonly List<Component> Pending = new List<Component>();

            public BuildContext(bool isAsset)
            {
                IsAsset = isAsset;
            }
        }

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static float _fixedTime;
        private static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Stack<BuildContext> _builds = new Stack<BuildContext>();
        private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

        /// <summary>The scene table: scene name -> code that creates its root objects and their components.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        /// <summary>Every error and exception logged since the last Reset.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Called at the end of each frame (Input uses it to forget the frame's button edges).</summary>
        internal static event Action FrameEnded;

        internal static bool BuildingAsset
        {
            get { return _builds.Count > 0 && _builds.Peek().IsAsset; }
        }

        /// <summary>Forgets every object, scene and clock reading: a fresh engine for the next test.</summary>
        public static void Reset()
        {
            foreach (GameObject go in _objects)
            {
                foreach (Component c in go._components)
                    c._destroyed = true;
                go._destroyed = true;
            }
            _objects.Clear();
            _fixedTime = 0f;
            _destroyQueue.Clear();
            _builds.Clear();
            Errors.Clear();
            QuitRequested = false;
            SceneManager.ResetState();
            Time.ResetClock();
            Resources.ClearCache();
            PlayerPrefs.Forget();
            Networking.Transport.Reset();
        }

        /// <summary>Loads the first scene at once, as the engine does at launch.</summary>
        public static void Start(string firstScene)
        {
            SceneManager.PerformLoad(firstScene, LoadSceneMode.Single);
        }

        public static void Frames(int count, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < count && !QuitRequested; i++)
                Step(deltaTime);
        }

        /// <summary>Runs frames until the given number of virtual seconds has passed.</summary>
        public static void Wait(float seconds, float deltaTime = 1f / 30f)
        {
            Frames(Mathf.CeilToInt(seconds / deltaTime), deltaTime);
        }

        /// <summary>A serialized field of a component the host is building that the editor left empty: it gets no blank.</summary>
        public static void KeepNull(Component component, string field)
        {
            SerializedFields.KeptNull.Add(new KeyValuePair<Component, string>(component, field));
        }

        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            SceneManager.ProcessPending();

            foreach (MonoBehaviour mb in Live())
                if (!mb._started && mb._awoken && mb.isActiveAndEnabled)
                {
                    mb._started = true;
                    if (Call(mb, "Start") is IEnumerator routine)
                        mb.StartCoroutine(routine);
                }

            MonoBehaviour[] live = Live();
            // Unlike Unity, this stub does not cap the elapsed time with Time.maximumDeltaTime. A
            // long frame runs every FixedUpdate pass that fits: a 1 s step at a 0.02 s fixed step
            // gives 50 passes.
            for (_fixedTime += deltaTime * Time.timeScale; _fixedTime >= Time.fixedDeltaTime; _fixedTime -= Time.fixedDeltaTime)
                foreach (MonoBehaviour mb in live)
                    if (mb._started && mb.isActiveAndEnabled)
                        Call(mb, "FixedUpdate");

            foreach (MonoBehaviour mb in live)
                if (mb._started && mb.isActiveAndEnabled)
                    Call(mb, "Update");

            foreach (MonoBehaviour mb in live)
                RunInvokes(mb);

            foreach (MonoBehaviour mb in live)
                RunCoroutines(mb, false);

            foreach (MonoBehaviour mb in Live())
                if (mb._started && mb.isActiveAndEnabled)
                    Call(mb, "LateUpdate");

            // OnGUI runs once a frame here. Unity calls it several times a frame, once per GUI
            // event such as layout and repaint.
            foreach (MonoBehaviour mb in Live())
                if (mb._started && mb.isActiveAndEnabled && FindMethod(mb.GetType(), "OnGUI") != null)
                {
                    GUI.Current = mb.gameObject;
                    Call(mb, "OnGUI");
                }
            GUI.EndFrame();

            foreach (MonoBehaviour mb in Live())
                RunCoroutines(mb, true);

            ProcessDestroyQueue();
            FrameEnded?.Invoke();
        }

        private static void RunInvokes(MonoBehaviour mb)
        {
            if (!mb || !mb.gameObject.activeInHierarchy || mb._invokes.Count == 0)
                return;
            foreach (Invocation inv in mb._invokes.ToArray())
            {
                if (inv.Due > Time.time || !mb._invokes.Contains(inv))
                    continue;
                if (inv.Repeat > 0f)
                    inv.Due += inv.Repeat;
                else
                    mb._invokes.Remove(inv);
                CallMessage(mb, inv.Method, null);
            }
        }

        private static void RunCoroutines(MonoBehaviour mb, bool endOfFrame)
        {
            if (!mb || mb._coroutines.Count == 0)
                return;
            foreach (Coroutine co in mb._coroutines.ToArray())
            {
                if (co.Done || co.WaitsForEndOfFrame != endOfFrame)
                    continue;
                if (!endOfFrame && co.LastStepFrame == Time.frameCount)
                    continue;
                if (co.Ready())
                {
                    co.LastStepFrame = Time.frameCount;
                    co.Step();
                }
            }
            mb._coroutines.RemoveAll(c => c.Done);
        }

        /// <summary>The root objects of the loaded scenes, DontDestroyOnLoad ones included.</summary>
        public static GameObject[] RootObjects()
        {
            return new List<GameObject>(Roots()).ToArray();
        }

        internal static IEnumerable<GameObject> Roots()
        {
            foreach (GameObject go in _objects.ToArray())
                if (!go._destroyed && !go._isAsset && go.transform._parent == null)
                    yield return go;
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        /// <summary>The behaviours of all objects that are active in the hierarchy, in tree order.</summary>
        private static MonoBehaviour[] Live()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject root in Roots())
                if (root._activeSelf)
                    list.AddRange(root.GetComponentsInChildren<MonoBehaviour>(false));
            return list.ToArray();
        }

        internal static void ComponentAddedToBuild(Component c)
        {
            ComponentAdded(c);
        }

        internal static void ComponentAdded(Component c)
        {
            if (_builds.Count > 0)
            {
                _builds.Peek().Pending.Add(c);
                if (c is MonoBehaviour pending)
                    pending._pendingBuild = true;
                return;
            }
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
                AwakeAndEnable(mb);
        }

        private static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            if (mb && mb._enabled && mb.gameObject.activeInHierarchy)
                Call(mb, "OnEnable");
        }

        internal static void Activated(GameObject go)
        {
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(false))
                if (!mb._pendingBuild && mb && mb.gameObject.activeInHierarchy)
                    AwakeAndEnable(mb);
        }

        /// <summary>Called while the object is still active, just before it goes inactive: its behaviours get OnDisable.</summary>
        internal static void Deactivated(GameObject go)
        {
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(false))
            {
                mb.StopAllCoroutines();
                if (mb._awoken && mb._enabled)
                    Call(mb, "OnDisable");
            }
        }

        /// <summary>Runs code that creates objects as a scene (isAsset false) or a prefab (isAsset true): serialized fields are
        /// filled in when it ends, and a scene's behaviours wake up.</summary>
        internal static void Build(bool isAsset, Action create, bool fill = true)
        {
            BuildContext ctx = new BuildContext(isAsset);
            _builds.Push(ctx);
            try
            {
                create();
                if (fill)
                    SerializedFields.FillPending(ctx.Pending);
            }
            finally
            {
                _builds.Pop();
            }
            foreach (Component c in ctx.Pending)
                if (c is MonoBehaviour mb)
                    mb._pendingBuild = false;
            if (isAsset)
                return;
            foreach (Component c in ctx.Pending)
                if (c is MonoBehaviour mb && mb && mb.gameObject.activeInHierarchy)
                    AwakeAndEnable(mb);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            _destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void ProcessDestroyQueue()
        {
            foreach (KeyValuePair<Object, float> entry in _destroyQueue.ToArray())
                if (entry.Value <= Time.time)
                {
                    _destroyQueue.Remove(entry);
                    DestroyNow(entry.Key);
                }
            _objects.RemoveAll(go => go._destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    Deactivated(go);
                foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                    if (mb._awoken)
                        Call(mb, "OnDestroy");
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    foreach (Component c in t.gameObject._components)
                        c._destroyed = true;
                    t.gameObject._destroyed = true;
                }
                if (go.transform._parent != null)
                    go.transform._parent._children.Remove(go.transform);
                return;
            }
            // Unity refuses to destroy a Transform and logs an error. This stub destroys the whole
            // game object instead.
            if (obj is Transform)
            {
                DestroyNow(((Transform)obj).gameObject);
                return;
            }
            if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb._awoken && mb.isActiveAndEnabled)
                        Call(mb, "OnDisable");
                    if (mb._awoken)
                        Call(mb, "OnDestroy");
                }
                comp.gameObject._components.Remove(comp);
            }
            obj._destroyed = true;
        }

        /// <summary>Calls a parameterless engine message (Awake, Start, Update ...) if the script has one; exceptions are logged.</summary>
        internal static object Call(Component target, string method)
        {
            return CallMessage(target, method, null);
        }

        internal static object CallMessage(Component target, string method, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), method);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            if (_methods.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                if (found != null)
                    break;
            }
            _methods[key] = found;
            return found;
        }
    }
}
