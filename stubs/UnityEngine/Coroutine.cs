// Stand-in for the engine's coroutines: YieldInstruction, WaitForSeconds, Coroutine, AsyncOperation and the runner.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal static readonly List<AsyncOperation> pending = new List<AsyncOperation>();

        public AsyncOperation() { pending.Add(this); }

        /// <summary>Set by the operation itself, from any thread; coroutines waiting on it resume on the next frame.</summary>
        public bool isDone { get; protected internal set; }

        /// <summary>Called on the main thread once a frame, before the coroutines, until isDone: an operation whose work
        /// belongs on the main thread (a scene load, a callback) does it here.</summary>
        protected internal virtual void Poll() { }

        internal static void PollAll()
        {
            foreach (var op in pending.ToArray())
            {
                if (!op.isDone) Engine.Guard(op.Poll);
                if (op.isDone) pending.Remove(op);
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;   // null (next frame), a WaitForSeconds end time, an AsyncOperation or a Coroutine
        internal float resumeAt;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
        }
    }

    static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Reset() => running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var co in running) if (co.owner == (object)owner && co.methodName == methodName) co.finished = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running) if ((object)co.owner == owner) co.finished = true;
        }

        internal static void StopAll(GameObject go)
        {
            foreach (var co in running) if ((object)co.owner.gameObject == go) co.finished = true;
        }

        /// <summary>Resumes every coroutine whose wait is over (once a frame, after Update).</summary>
        internal static void Tick()
        {
            foreach (var co in running.ToArray())
            {
                if (co.finished || !Ready(co)) continue;
                Step(co);
            }
            running.RemoveAll(c => c.finished);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case AsyncOperation op: return op.isDone;
                case Coroutine inner: return inner.finished;
                default: return true;
            }
        }

        // Runs the coroutine up to its next yield (nested enumerators run at once, as the engine does).
        static void Step(Coroutine co)
        {
            co.waitingOn = null;
            while (!co.finished && co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more = false;
                object cur = null;
                bool ok = Engine.Guard(() => { more = top.MoveNext(); if (more) cur = top.Current; });
                if (!ok || !more)
                {
                    co.stack.Pop();
                    if (!ok) { co.finished = true; break; }
                    continue;
                }
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = cur;
                if (cur is WaitForSeconds w) co.resumeAt = Time.Now + w.seconds;
                return;
            }
            co.finished = true;
        }
    }
}
