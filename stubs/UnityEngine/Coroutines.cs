// Stand-in for Unity's coroutine scheduler and yield instructions (not Unity): Coroutine, WaitForSeconds & co.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Routine, Async }
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_method;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Wait m_wait;
        internal int m_frame;
        internal float m_until;
        internal Coroutine m_waitRoutine;
        internal AsyncOperation m_waitAsync;
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        public static void Clear() { s_running.Clear(); }

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_root = routine, m_method = method };
            co.m_stack.Push(routine);
            s_running.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_done)
            {
                var top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Engine.ReportException(e); Finish(co); return; }
                if (co.m_done) return;
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                co.m_frame = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds w: co.m_wait = Coroutine.Wait.Seconds; co.m_until = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: co.m_wait = Coroutine.Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: co.m_wait = Coroutine.Wait.Fixed; return;
                    case Coroutine c:
                        if (c.m_done) continue;
                        co.m_wait = Coroutine.Wait.Routine; co.m_waitRoutine = c; c.m_waiters.Add(co); return;
                    case AsyncOperation op:
                        if (op.isDone) { co.m_wait = Coroutine.Wait.Frame; return; }
                        co.m_wait = Coroutine.Wait.Async; co.m_waitAsync = op; return;
                    case IEnumerator nested:
                        co.m_stack.Push(nested); continue;
                    default: co.m_wait = Coroutine.Wait.Frame; return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            if (co.m_done) return;
            co.m_done = true;
            s_running.Remove(co);
            var waiters = co.m_waiters.ToList();
            co.m_waiters.Clear();
            foreach (var w in waiters) if (!w.m_done && w.m_waitRoutine == co) { w.m_waitRoutine = null; Advance(w); }
        }

        static void Run(Func<Coroutine, bool> ready)
        {
            foreach (var co in s_running.ToArray())
                if (!co.m_done && ready(co)) Advance(co);
        }
        public static void RunFixed()
        {
            int f = Time.frameCount;
            var list = s_running.Where(c => c.m_wait == Coroutine.Wait.Fixed).ToList();
            foreach (var co in list) if (!co.m_done && co.m_wait == Coroutine.Wait.Fixed) Advance(co);
        }
        public static void RunFrame()
        {
            int f = Time.frameCount;
            Run(co => co.m_frame < f && (co.m_wait == Coroutine.Wait.Frame
                || (co.m_wait == Coroutine.Wait.Seconds && Time.time >= co.m_until - 1e-6f)
                || (co.m_wait == Coroutine.Wait.Async && co.m_waitAsync.isDone)));
        }
        public static void RunEndOfFrame()
        {
            var list = s_running.Where(c => c.m_wait == Coroutine.Wait.EndOfFrame).ToList();
            foreach (var co in list) if (!co.m_done && co.m_wait == Coroutine.Wait.EndOfFrame) Advance(co);
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var co in s_running.ToArray()) if (co.m_owner == (object)owner && co.m_root == routine) Kill(co);
        }
        public static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_owner == (object)owner) Kill(routine);
        }
        public static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_running.ToArray()) if (co.m_owner == (object)owner) Kill(co);
        }
        // A stopped coroutine never resumes; coroutines waiting on it stay waiting, as in Unity.
        static void Kill(Coroutine co)
        {
            if (co.m_done) return;
            co.m_done = true;
            s_running.Remove(co);
        }
    }
}
