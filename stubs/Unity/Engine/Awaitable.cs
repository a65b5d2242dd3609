// Stand-in for UnityEngine.Awaitable (Unity engine): awaits completed by the frame loop.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public class Awaitable
    {
        internal int dueFrame;
        bool completed;
        Action continuation;

        /// <summary>
        /// The cancellation token is ignored here, whereas in Unity a cancelled token ends the
        /// await with OperationCanceledException.
        /// </summary>
        public static Awaitable NextFrameAsync(CancellationToken cancellationToken = default)
        {
            var a = new Awaitable { dueFrame = Time.frameCount + 1 };
            EngineLoop.awaitables.Add(a);
            return a;
        }

        internal void Complete()
        {
            completed = true;
            var c = continuation;
            continuation = null;
            c?.Invoke();
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : INotifyCompletion
        {
            readonly Awaitable owner;
            internal Awaiter(Awaitable owner) { this.owner = owner; }
            public bool IsCompleted => owner.completed;
            public void OnCompleted(Action continuation)
            {
                if (owner.completed) continuation();
                else owner.continuation += continuation;
            }
            public void GetResult() { }
        }
    }
}
