// Stand-in for UnityEngine: yield instructions and the coroutine scheduler run by EngineHost's loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Something a coroutine waits on until keepWaiting turns false (AsyncOperation, WWW).
    internal interface IEngineWait
    {
        bool keepWaiting { get; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal int waitFrame;
        internal float waitUntil = -1f;
        internal bool waitEndOfFrame;
        internal IEngineWait waitOn;
        internal Coroutine waitCoroutine;

        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        static List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() => running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in running)
                if (ReferenceEquals(c.owner, owner) && match(c)) c.finished = true;
            running.RemoveAll(c => c.finished);
        }

        internal static void StopOwner(MonoBehaviour owner) => Stop(owner, c => true);

        static void Advance(Coroutine c)
        {
            c.waitFrame = int.MaxValue;
            c.waitUntil = -1f;
            c.waitEndOfFrame = false;
            c.waitOn = null;
            c.waitCoroutine = null;
            while (!c.finished)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    EngineHost.ReportException(e);
                    c.finished = true;
                    return;
                }
                if (c.finished) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.finished = true; return; }
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.finished) continue;
                        c.waitCoroutine = other;
                        return;
                    case WaitForSeconds w:
                        c.waitUntil = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.waitEndOfFrame = true;
                        return;
                    case IEngineWait wait:
                        c.waitOn = wait;
                        return;
                    default:
                        c.waitFrame = Time.frameCount;
                        return;
                }
            }
        }

        static bool Alive(Coroutine c)
        {
            if (c.finished) return false;
            MonoBehaviour o = c.owner;
            if (o.destroyed || o.gameObject == null || !o.gameObject.activeInHierarchy) { c.finished = true; return false; }
            return true;
        }

        // Resumes every coroutine whose wait is over (the loop's coroutine phase).
        internal static void Step()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (!Alive(c) || c.waitEndOfFrame) continue;
                bool ready;
                if (c.waitOn != null) ready = !c.waitOn.keepWaiting;
                else if (c.waitCoroutine != null) ready = c.waitCoroutine.finished;
                else if (c.waitUntil >= 0f) ready = Time.time >= c.waitUntil;
                else ready = Time.frameCount > c.waitFrame;
                if (ready) Advance(c);
            }
            running.RemoveAll(c => c.finished);
        }

        internal static void EndOfFrame()
        {
            foreach (Coroutine c in running.ToArray())
                if (Alive(c) && c.waitEndOfFrame) Advance(c);
            running.RemoveAll(c => c.finished);
        }
    }
}
