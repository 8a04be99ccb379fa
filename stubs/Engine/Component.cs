// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour with the script life cycle.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject?.transform; }
        }

        public override string name
        {
            get { return _gameObject != null ? _gameObject.name : base.name; }
            set
            {
                if (_gameObject != null)
                    _gameObject.name = value;
            }
        }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return _gameObject.GetComponent(type);
        }

        public Component GetComponent(string type)
        {
            return _gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return _gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return _gameObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return _gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return _gameObject.GetComponentInParent<T>();
        }

        public T[] GetComponentsInParent<T>()
        {
            return _gameObject.GetComponentsInParent<T>();
        }

        public bool CompareTag(string value)
        {
            return _gameObject.CompareTag(value);
        }

        /// <summary>
        /// Unity also has overloads that take a SendMessageOptions argument. This stub has none,
        /// and BroadcastMessage lacks them too.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            _gameObject.SendMessage(methodName, value);
        }

        public void BroadcastMessage(string methodName, object value = null)
        {
            _gameObject.BroadcastMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (_gameObject != null && _gameObject.activeInHierarchy && this is MonoBehaviour mb && mb._awoken)
                    EngineHost.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        internal bool _pendingBuild;
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal readonly List<EngineHost.Invocation> _invokes = new List<EngineHost.Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                return null;
            Coroutine co = new Coroutine(this, routine);
            if (!_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                co.Done = true;
                return co;
            }
            _coroutines.Add(co);
            co.LastStepFrame = Time.frameCount;
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(EngineHost.CallMessage(this, methodName, null) as IEnumerator);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.Done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in _coroutines)
                if (co.Routine == routine)
                    co.Done = true;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in _coroutines)
                if (co.MethodName == methodName)
                    co.Done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in _coroutines)
                co.Done = true;
            _coroutines.Clear();
        }

        public void Invoke(string methodName, float time)
        {
            _invokes.Add(new EngineHost.Invocation(methodName, Time.time + time, -1f));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            _invokes.Add(new EngineHost.Invocation(methodName, Time.time + time, repeatRate));
        }

        public void CancelInvoke()
        {
            _invokes.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            _invokes.RemoveAll(i => i.Method == methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return _invokes.Exists(i => i.Method == methodName);
        }

        public bool IsInvoking()
        {
            return _invokes.Count > 0;
        }
    }
}
