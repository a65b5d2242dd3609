// Stand-in for UnityEngine.Coroutine and YieldInstruction (Unity engine): coroutine stepping.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waiting;
        internal int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            stack.Clear();
        }

        bool Waiting() => waiting is Coroutine c && !c.done;

        // Runs the routine until its next yield (null or anything else: one frame; a Coroutine: until it is done);
        // a nested IEnumerator runs at once inside it.
        internal void Advance()
        {
            lastFrame = Time.frameCount;
            if (done) return;
            if (waiting != null)
            {
                if (Waiting()) return;
                waiting = null;
            }
            while (stack.Count > 0 && !done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, owner); Stop(); return; }
                if (done) return; // stopped from inside its own step
                if (!more) { stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested) { stack.Push(nested); continue; }
                if (cur is Coroutine c && c.done) continue;
                waiting = cur;
                return;
            }
            done = true;
        }
    }
}
