// Stand-in for the Unity engine (not rebuilt): coroutines, the things they may yield, and the
// scheduler that resumes them from the frame loop (UnityHost).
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
        internal bool done;

        internal Coroutine()
        {
        }
    }

    /// <summary>Counts game time (Time.time), not real time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Waits while keepWaiting is true, checked once a frame.</summary>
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

        public virtual void Reset()
        {
        }
    }

    internal static class Scheduler
    {
        private enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Routine
        }

        private sealed class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle;
            public Wait wait;
            public int yieldFrame;
            public double until;
            public Coroutine awaited;
        }

        private static readonly List<Routine> routines = new List<Routine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator enumerator)
        {
            Routine routine = new Routine { owner = owner, handle = new Coroutine() };
            routine.stack.Push(enumerator);
            routines.Add(routine);
            Step(routine);
            return routine.handle;
        }

        internal static void Stop(Coroutine handle)
        {
            if (handle == null)
            {
                return;
            }
            handle.done = true;
            routines.RemoveAll(r => r.handle == handle);
        }

        internal static void StopOwner(MonoBehaviour owner)
        {
            foreach (Routine routine in routines)
            {
                if (ReferenceEquals(routine.owner, owner))
                {
                    routine.handle.done = true;
                }
            }
            routines.RemoveAll(r => r.handle.done);
        }

        internal static void Clear()
        {
            foreach (Routine routine in routines)
            {
                routine.handle.done = true;
            }
            routines.Clear();
        }

        /// <summary>Resumes each routine whose wait is over, at most once per phase.</summary>
        internal static void RunPhase(bool endOfFrame)
        {
            foreach (Routine routine in routines.ToArray())
            {
                if (routine.handle.done)
                {
                    continue;
                }
                MonoBehaviour owner = routine.owner;
                if (owner.destroyed || owner.gameObject is null || owner.gameObject.destroyed || !owner.gameObject.activeSelf)
                {
                    routine.handle.done = true;
                    continue;
                }
                if (Ready(routine, endOfFrame))
                {
                    Step(routine);
                }
            }
            routines.RemoveAll(r => r.handle.done);
        }

        private static bool Ready(Routine routine, bool endOfFrame)
        {
            switch (routine.wait)
            {
                case Wait.EndOfFrame:
                    return endOfFrame;
                case Wait.Seconds:
                    return !endOfFrame && UnityHost.gameTime + 1e-6 >= routine.until;
                case Wait.Routine:
                    return !endOfFrame && routine.awaited.done;
                default:
                    return !endOfFrame && routine.yieldFrame < UnityHost.frame;
            }
        }

        private static void Step(Routine routine)
        {
            while (!routine.handle.done)
            {
                if (routine.stack.Count == 0)
                {
                    routine.handle.done = true;
                    return;
                }
                IEnumerator top = routine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    routine.handle.done = true;
                    Debug.LogException(e);
                    return;
                }
                if (routine.handle.done)
                {
                    return;
                }
                if (!moved)
                {
                    routine.stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                routine.yieldFrame = UnityHost.frame;
                if (yielded is WaitForSeconds seconds)
                {
                    routine.wait = Wait.Seconds;
                    routine.until = UnityHost.gameTime + seconds.seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                {
                    routine.wait = Wait.EndOfFrame;
                }
                else if (yielded is Coroutine awaited)
                {
                    if (awaited.done)
                    {
                        continue;
                    }
                    routine.wait = Wait.Routine;
                    routine.awaited = awaited;
                }
                else if (yielded is IEnumerator nested)
                {
                    // A nested IEnumerator (also a CustomYieldInstruction or a WWW) runs in place and
                    // takes its first step at once, as StartCoroutine would.
                    routine.stack.Push(nested);
                    continue;
                }
                else
                {
                    routine.wait = Wait.NextFrame;
                }
                return;
            }
        }
    }
}
