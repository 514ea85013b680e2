// Stand-in for Unity's coroutine types (Unity can't run here): YieldInstruction, WaitForSeconds, WaitUntil,
// WaitForEndOfFrame, AsyncOperation, Coroutine, and the scheduler that EngineHost's player loop runs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // Resumes once this many scaled seconds have passed (at the earliest on the next frame).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    // Checked when yielded and then each frame after Update; resumes once the predicate is true.
    public sealed class WaitUntil
    {
        internal readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }
    }

    // Resumes in the end-of-frame phase.
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // An operation that finishes later; a coroutine yielding it resumes (checked each frame) once isDone.
    public class AsyncOperation : YieldInstruction
    {
        // Finished operations (e.g. a web request's) override this.
        public virtual bool isDone
        {
            get { return false; }
        }
    }

    // A running coroutine; yielding one waits until it ends.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;                       // the enumerator StartCoroutine got
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>(); // nested enumerators, innermost last
        internal object m_Wait;                               // what it yielded last
        internal int m_YieldFrame;                            // Time.frameCount when it yielded
        internal double m_ResumeTime;                         // for WaitForSeconds
        internal bool m_Done;
        internal List<Coroutine> m_Waiters;                   // coroutines that yielded this one

        internal Coroutine()
        {
        }
    }

    public static partial class EngineHost
    {
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            GameObject go = owner.m_GameObject;
            if (owner.m_Destroyed || ReferenceEquals(go, null) || !go.activeInHierarchy || go.IsAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_Owner = owner;
            co.m_Routine = routine;
            co.m_Stack.Add(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (ReferenceEquals(co.m_Owner, owner) && ReferenceEquals(co.m_Routine, routine))
                {
                    Finish(co);
                }
            }
        }

        // Stops the coroutines of scripts that were destroyed or whose object is no longer active.
        internal static void StopInactiveCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                MonoBehaviour owner = co.m_Owner;
                if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy || owner.m_GameObject.IsAsset)
                {
                    Finish(co);
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (ReferenceEquals(co.m_Owner, owner))
                {
                    Finish(co);
                }
            }
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        private static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack[co.m_Stack.Count - 1];
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    ReportException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done)
                {
                    return; // stopped from inside
                }
                if (!moved)
                {
                    co.m_Stack.RemoveAt(co.m_Stack.Count - 1);
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue; // the parent enumerator resumes at once
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    co.m_Stack.Add(nested);
                    continue;
                }
                WaitUntil until = y as WaitUntil;
                if (until != null)
                {
                    bool ready;
                    if (!CheckUntil(co, until, out ready))
                    {
                        return;
                    }
                    if (ready)
                    {
                        continue;
                    }
                }
                Coroutine other = y as Coroutine;
                if (other != null)
                {
                    if (other.m_Done)
                    {
                        continue;
                    }
                    if (other.m_Waiters == null)
                    {
                        other.m_Waiters = new List<Coroutine>();
                    }
                    other.m_Waiters.Add(co);
                }
                co.m_Wait = y;
                co.m_YieldFrame = Time.frameCount;
                WaitForSeconds seconds = y as WaitForSeconds;
                if (seconds != null)
                {
                    co.m_ResumeTime = Time.s_Time + seconds.m_Seconds;
                }
                return;
            }
        }

        // False when the predicate threw (the coroutine is then ended).
        private static bool CheckUntil(Coroutine co, WaitUntil until, out bool ready)
        {
            try
            {
                ready = until.m_Predicate();
                return true;
            }
            catch (Exception e)
            {
                ReportException(e);
                Finish(co);
                ready = false;
                return false;
            }
        }

        // Ends (or stops) a coroutine; the coroutines waiting for it resume at once.
        private static void Finish(Coroutine co)
        {
            if (co.m_Done)
            {
                return;
            }
            co.m_Done = true;
            co.m_Stack.Clear();
            s_Coroutines.Remove(co);
            if (co.m_Waiters != null)
            {
                List<Coroutine> waiters = co.m_Waiters;
                co.m_Waiters = null;
                foreach (Coroutine w in waiters)
                {
                    if (!w.m_Done && ReferenceEquals(w.m_Wait, co))
                    {
                        w.m_Wait = null;
                        Step(w);
                    }
                }
            }
        }

        // The coroutine phase of a frame (after Update): resumes every coroutine whose wait is over.
        private static void RunCoroutines()
        {
            int frame = Time.frameCount;
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                object wait = co.m_Wait;
                bool ready;
                if (wait is WaitForEndOfFrame || wait is Coroutine)
                {
                    continue; // resumed by the end-of-frame phase / by the other coroutine's end
                }
                else if (wait is WaitForSeconds)
                {
                    ready = co.m_YieldFrame < frame && Time.s_Time >= co.m_ResumeTime - 1e-6;
                }
                else if (wait is WaitUntil)
                {
                    if (!CheckUntil(co, (WaitUntil)wait, out ready))
                    {
                        continue;
                    }
                }
                else if (wait is AsyncOperation)
                {
                    ready = co.m_YieldFrame < frame && ((AsyncOperation)wait).isDone;
                }
                else
                {
                    ready = co.m_YieldFrame < frame; // null (or anything else): the next frame
                }
                if (ready)
                {
                    co.m_Wait = null;
                    Step(co);
                }
            }
        }

        // The end-of-frame phase: resumes the coroutines that yielded WaitForEndOfFrame before it began.
        private static void RunEndOfFrameCoroutines()
        {
            List<KeyValuePair<Coroutine, object>> due = new List<KeyValuePair<Coroutine, object>>();
            foreach (Coroutine co in s_Coroutines)
            {
                if (co.m_Wait is WaitForEndOfFrame)
                {
                    due.Add(new KeyValuePair<Coroutine, object>(co, co.m_Wait));
                }
            }
            foreach (KeyValuePair<Coroutine, object> entry in due)
            {
                Coroutine co = entry.Key;
                if (!co.m_Done && ReferenceEquals(co.m_Wait, entry.Value))
                {
                    co.m_Wait = null;
                    Step(co);
                }
            }
        }
    }
}
