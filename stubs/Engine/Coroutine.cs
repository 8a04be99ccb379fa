// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly string MethodName;
        internal bool Done;
        internal int LastStepFrame = -1;
        private object _waitingOn;
        private float _waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            MethodName = routine.GetType().Name.Split('>')[0].TrimStart('<');
            _stack.Push(routine);
        }

        internal bool WaitsForEndOfFrame
        {
            get { return _waitingOn is WaitForEndOfFrame; }
        }

        /// <summary>True when the thing the routine yielded lets it go on.</summary>
        internal bool Ready()
        {
            switch (_waitingOn)
            {
                case null:
                    return true;
                case WaitForSeconds _:
                    return Time.time >= _waitUntil;
                case WaitForSecondsRealtime _:
                    return Time.realtimeSinceStartup >= _waitUntil;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case Coroutine other:
                    return other.Done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        /// <summary>Runs the routine to its next yield.</summary>
        internal void Step()
        {
            while (!Done && _stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Done = true;
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitingOn = current;
                if (current is WaitForSeconds wait)
                    _waitUntil = Time.time + wait.Seconds;
                else if (current is WaitForSecondsRealtime waitReal)
                    _waitUntil = Time.realtimeSinceStartup + waitReal.Seconds;
                return;
            }
            Done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Ready has no case for this type, so a routine that yields it goes on in the next Update
    /// pass. Unity resumes it after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal readonly float Seconds;
        private readonly float _until;

        public WaitForSecondsRealtime(float time)
        {
            Seconds = time;
            _until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < _until; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !_predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return _predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Action OnActivate;
        internal bool Finished;

        public bool allowSceneActivation = true;

        /// <summary>
        /// This reads 0.9 until Finish runs and then jumps to 1, whatever allowSceneActivation
        /// says. Unity reports a value that rises while loading.
        /// </summary>
        public float progress
        {
            get { return Finished ? 1f : 0.9f; }
        }

        public bool isDone
        {
            get { return Finished; }
        }

        public int priority { get; set; }

        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            Finished = true;
            completed?.Invoke(this);
        }
    }
}
