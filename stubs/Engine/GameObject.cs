// Stand-in for the Unity engine: GameObject, a named node of the scene tree that carries components.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal string _scene;
        private readonly Transform _transform;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _isAsset = EngineHost.BuildingAsset;
            _scene = SceneManager.CurrentSceneForNewObjects;
            // Every new object gets a RectTransform here, even outside a canvas, whereas Unity
            // gives a plain Transform unless a RectTransform is asked for.
            _transform = new RectTransform();
            _transform._gameObject = this;
            _components.Add(_transform);
            EngineHost.Register(this);
            foreach (Type type in components)
                AddComponent(type);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (_isAsset || _destroyed)
                    return false;
                Transform t = _transform;
                while (t != null)
                {
                    if (!t._gameObject._activeSelf)
                        return false;
                    t = t._parent;
                }
                return true;
            }
        }

        internal bool InScene
        {
            get { return !_transform.root.gameObject._isAsset; }
        }

        public Scene scene
        {
            get { return new Scene(_transform.root.gameObject._scene); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            bool wasActive = activeInHierarchy;
            if (wasActive && !value)
                EngineHost.Deactivated(this);
            _activeSelf = value;
            if (!wasActive && activeInHierarchy)
                EngineHost.Activated(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform))
                return _transform;
            foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent req = (RequireComponent)attr;
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null)
                        AddComponent(t);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            EngineHost.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
                if (c is T t && !c._destroyed)
                    return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
                if (type.IsInstanceOfType(c) && !c._destroyed)
                    return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in _components)
                if (c.GetType().Name == type && !c._destroyed)
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in _components)
                if (c is T t && !c._destroyed)
                    list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            // Only each visited object's own active flag is checked, so with includeInactive false
            // an object that is active itself but sits under an inactive parent is still searched;
            // Unity goes by activeInHierarchy and returns nothing in that case.
            if (!includeInactive && !go._activeSelf)
                return;
            foreach (Component c in go._components)
                if (c is T t && !c._destroyed)
                    list.Add(t);
            foreach (Transform child in go._transform._children.ToArray())
                CollectInChildren(child._gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            Transform t = _transform;
            while (t != null)
            {
                T found = t._gameObject.GetComponent<T>();
                if (found != null && (t._gameObject.activeInHierarchy || _isAsset))
                    return found;
                t = t._parent;
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            List<T> list = new List<T>();
            // Components on inactive objects are included here, whereas Unity's
            // GetComponentsInParent without includeInactive leaves inactive objects out.
            for (Transform t = _transform; t != null; t = t._parent)
                list.AddRange(t._gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null);
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in _components.ToArray())
                if (c is MonoBehaviour)
                    EngineHost.CallMessage(c, methodName, value);
        }

        public void BroadcastMessage(string methodName, object value = null)
        {
            foreach (MonoBehaviour c in GetComponentsInChildren<MonoBehaviour>(false))
                EngineHost.CallMessage(c, methodName, value);
        }

        /// <summary>Finds an active object by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            string[] parts = path.Split('/');
            foreach (GameObject root in EngineHost.Roots())
            {
                if (!root._activeSelf)
                    continue;
                if (parts.Length > 1 || name.StartsWith("/"))
                {
                    if (root.name != parts[0])
                        continue;
                    Transform t = parts.Length == 1 ? root.transform : root.transform.Find(path.Substring(parts[0].Length + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                    continue;
                }
                foreach (Transform t in root.GetComponentsInChildren<Transform>(false))
                    if (t.name == name)
                        return t.gameObject;
            }
            return null;
        }
    }
}
