// Stand-in for the Unity engine (coroutines and yield instructions): a coroutine is resumed by the frame
// loop when what it yielded is done.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float mEnd = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                // Time.realtimeSinceStartup here is the sum of the frame times, not the wall clock
                // as in Unity, so the wait ends after enough frames have run, however long they
                // take.
                if (mEnd < 0f || mEnd > Time.realtimeSinceStartup + waitTime) mEnd = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < mEnd) return true;
                mEnd = -1f;
                return false;
            }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>
    /// This stub has no progress or priority, unlike Unity's AsyncOperation; isDone stays false
    /// until Complete is called.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }

        readonly MonoBehaviour mOwner;
        readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal readonly IEnumerator root;
        internal string methodName;
        object mWaitingFor;
        float mResumeTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            mOwner = owner;
            root = routine;
            mStack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            mOwner.mCoroutines.Remove(this);
        }

        internal bool Ready(Phase phase)
        {
            if (done) return false;
            switch (mWaitingFor)
            {
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= mResumeTime;
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case Coroutine c: return phase == Phase.Update && c.done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update;
            }
        }

        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = mStack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    mStack.Pop();
                    if (mStack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is Coroutine))
                {
                    mStack.Push(nested);
                    continue;
                }
                mWaitingFor = y;
                if (y is WaitForSeconds w) mResumeTime = Time.time + w.m_Seconds;
                return;
            }
        }
    }
}
