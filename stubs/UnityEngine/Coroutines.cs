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

    // Counts game time, not real time.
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
        private sealed class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public readonly Coroutine handle = new Coroutine();
            public bool endOfFrame;
            public Func<bool> ready;
        }

        private static readonly List<Routine> routines = new List<Routine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator enumerator)
        {
            Routine routine = new Routine { owner = owner };
            routine.stack.Push(enumerator);
            routines.Add(routine);
            Step(routine);
            return routine.handle;
        }

        // null: all routines.
        internal static void StopOwner(MonoBehaviour owner)
        {
            foreach (Routine routine in routines)
            {
                if (owner is null || ReferenceEquals(routine.owner, owner))
                {
                    routine.handle.done = true;
                }
            }
            routines.RemoveAll(r => r.handle.done);
        }

        internal static void RunPhase(bool endOfFrame)
        {
            foreach (Routine routine in routines.ToArray())
            {
                // A routine is resumed whatever the state of its owner's GameObject. Unity stops
                // all of a MonoBehaviour's coroutines when its GameObject is deactivated.
                if (!routine.handle.done && (endOfFrame ? routine.endOfFrame : !routine.endOfFrame && routine.ready()))
                {
                    Step(routine);
                }
            }
            routines.RemoveAll(r => r.handle.done);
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
                int frame = UnityHost.frame;
                routine.endOfFrame = yielded is WaitForEndOfFrame;
                if (yielded is WaitForSeconds seconds)
                {
                    double until = UnityHost.gameTime + seconds.seconds;
                    routine.ready = () => UnityHost.gameTime + 1e-6 >= until;
                }
                else if (yielded is Coroutine awaited)
                {
                    if (awaited.done)
                    {
                        continue;
                    }
                    routine.ready = () => awaited.done;
                }
                else if (yielded is IEnumerator nested)
                {
                    // Also a CustomYieldInstruction or a WWW: runs in place, its first step at once.
                    routine.stack.Push(nested);
                    continue;
                }
                else
                {
                    routine.ready = () => frame < UnityHost.frame;
                }
                return;
            }
        }
    }
}
