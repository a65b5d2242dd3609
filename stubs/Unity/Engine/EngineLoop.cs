// Stand-in for the Unity player loop (stand-in API): frames, lifecycle messages, coroutines, deferred destroys, scene reset.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Fixed frame step used as Time.deltaTime.
        public static float DeltaTime { get; set; } = 1f / 60f;
        // Raised each frame after Start and before Update (input devices process here).
        public static event Action BeforeUpdate;
        // Raised by Reset before the scene is cleared, so other stand-ins drop their static state.
        public static event Action OnReset;

        internal static readonly List<GameObject> SceneObjects = new List<GameObject>();
        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Awaitable> awaitables = new List<Awaitable>();
        internal static bool creatingAsset, deferActivation;
        internal static float time;
        internal static int frameCount;

        static readonly List<Component> live = new List<Component>();
        static List<Component> sorted;
        static readonly List<Component> pendingStart = new List<Component>();
        static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();
        static readonly EngineSynchronizationContext context = new EngineSynchronizationContext();
        static bool inFrame;

        // Runs the given number of frames (one by default).
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>
        /// A frame here sends only the messages below; there is no FixedUpdate, physics or
        /// rendering step, all of which Unity's player loop runs.
        /// </summary>
        static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("EngineLoop.Step called inside a frame");
            inFrame = true;
            try
            {
                SynchronizationContext.SetSynchronizationContext(context);
                SceneManagement.SceneManager.ProcessPendingLoad();
                frameCount++;
                time += DeltaTime;
                foreach (var a in awaitables.Where(a => a.dueFrame <= frameCount).ToArray())
                {
                    awaitables.Remove(a);
                    Guard(a.Complete);
                }
                context.Pump();
                RunStarts();
                Guard(BeforeUpdate);
                foreach (var c in Sorted()) if (Ticks(c)) Call(c, "Update");
                foreach (var co in coroutines.ToArray())
                {
                    if (co.done || co.owner.destroyed) { coroutines.Remove(co); continue; }
                    if (co.lastFrame == frameCount) continue;
                    co.Advance();
                    if (co.done) coroutines.Remove(co);
                }
                foreach (var c in Sorted()) if (Ticks(c)) Call(c, "LateUpdate");
                // OnGUI is called once per frame here, whereas Unity may call it several times per
                // frame, once for each GUI event.
                foreach (var c in Sorted()) if (Ticks(c)) Call(c, "OnGUI");
                RunDestroys();
                SceneManagement.SceneManager.ProcessPendingLoad();
            }
            finally { inFrame = false; }
        }

        // Destroys every scene object, prefab asset and loaded asset, and clears the loop's queues and clocks.
        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            context.Pump(); // in-flight continuations (e.g. asset loads) finish before the world is cleared
            Guard(OnReset);
            foreach (var go in SceneObjects.ToArray()) if (go.transform.parent == null) DestroyGameObjectNow(go);
            foreach (var go in SceneObjects.ToArray()) DestroyGameObjectNow(go);
            SceneObjects.Clear();
            foreach (var so in scriptableObjects.ToArray()) so.DestroyNow();
            scriptableObjects.Clear();
            AddressableAssets.Addressables.Clear();
            SceneManagement.SceneManager.Clear();
            PlayerPrefs.Clear();
            live.Clear(); sorted = null;
            pendingStart.Clear(); pendingDestroys.Clear(); coroutines.Clear(); awaitables.Clear();
            context.Clear();
            time = 0f; frameCount = 0;
        }

        static void Guard(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try { h(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        static bool Ticks(Component c) => !c.destroyed && c.lcStarted && c.lcEnabled;

        static List<Component> Sorted()
        {
            live.RemoveAll(c => c.destroyed);
            return sorted ??= live.OrderBy(c => c.lcOrder).ToList();
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 100 && pendingStart.Count > 0; pass++)
            {
                var batch = pendingStart.OrderBy(c => c.lcOrder).ToList();
                pendingStart.Clear();
                foreach (var c in batch)
                {
                    if (c.destroyed || c.lcStarted || !c.lcEnabled) continue;
                    c.lcStarted = true;
                    var r = Call(c, "Start");
                    if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                }
            }
        }

        static void RunDestroys()
        {
            var due = pendingDestroys.Where(p => p.due <= time).ToList();
            pendingDestroys.RemoveAll(p => p.due <= time);
            foreach (var (obj, _) in due) if (!obj.destroyed) obj.DestroyNow();
        }

        // Runs the action in the loop's next continuation pump (inside a frame, on the loop's thread).
        internal static void Post(Action action) => context.Post(_ => action(), null);

        internal static void ScheduleDestroy(Object obj, float delay)
            => pendingDestroys.Add((obj, delay > 0f ? time + delay : float.NegativeInfinity));

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            methods[(type, name)] = m;
            return m;
        }

        internal static object Call(Object target, string name)
        {
            var m = FindMessage(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            return null;
        }

        // ---- lifecycle ----
        // After a scene builder ran with activation deferred: Awake/OnEnable in [DefaultExecutionOrder] order, as a scene load does.
        internal static void ActivateLoadedScene()
        {
            var comps = SceneObjects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components)
                .Where(c => !c.lcAwoken || (!c.lcEnabled && c.IsEnabledForLifecycle))
                .OrderBy(c => c.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0).ToList();
            foreach (var c in comps) if (!c.destroyed && c.gameObject.activeInHierarchy) AwakeAndEnable(c);
        }

        internal static void AwakeAndEnable(Component c)
        {
            if (c.destroyed || deferActivation) return;
            if (!c.lcAwoken)
            {
                c.lcAwoken = true;
                c.lcOrder = c.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                var t = c.GetType();
                if (FindMessage(t, "Update") != null || FindMessage(t, "LateUpdate") != null || FindMessage(t, "OnGUI") != null)
                {
                    live.Add(c);
                    sorted = null;
                }
                Call(c, "Awake");
                if (c.destroyed) return;
            }
            if (!c.lcEnabled && c.IsEnabledForLifecycle && c.gameObject.inScene && c.gameObject.activeInHierarchy) Enable(c);
        }

        static void Enable(Component c)
        {
            c.lcEnabled = true;
            Call(c, "OnEnable");
            if (!c.lcStarted) pendingStart.Add(c);
        }

        static void Disable(Component c)
        {
            c.lcEnabled = false;
            Call(c, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.lcAwoken || deferActivation || b.destroyed || !b.gameObject.inScene || !b.gameObject.activeInHierarchy) return;
            if (b.enabled && !b.lcEnabled) Enable(b);
            else if (!b.enabled && b.lcEnabled) Disable(b);
        }

        internal static void Activate(GameObject go)
        {
            if (!go.inScene || go.destroyed || deferActivation) return;
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                AwakeAndEnable(c);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf && go.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            if (!go.inScene || go.destroyed) return;
            foreach (var c in go.components.ToArray()) if (c.lcEnabled) Disable(c);
            foreach (var co in coroutines.ToArray()) if (co.owner.gameObject == go) co.Stop();
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void ParentChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (!wasActive && now) Activate(go);
            else if (wasActive && !now) Deactivate(go);
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var c in go.transform.children) Collect(c.gameObject, all);
        }

        internal static void DestroyGameObjectNow(GameObject go)
        {
            if (go.destroyed) return;
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all) foreach (var c in g.components.ToArray()) if (c.lcEnabled && !c.destroyed) Disable(c);
            foreach (var g in all) foreach (var c in g.components.ToArray()) if (c.lcAwoken && !c.destroyed) Call(c, "OnDestroy");
            foreach (var g in all)
            {
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
                SceneObjects.Remove(g);
            }
            go.transform.parent?.children.Remove(go.transform);
            sorted = null;
        }

        internal static void DestroyComponentNow(Component c)
        {
            if (c.destroyed) return;
            if (c is Transform) { Debug.LogError("Destroying the Transform component of a GameObject is not allowed."); return; }
            if (c.lcEnabled) Disable(c);
            if (c.lcAwoken) Call(c, "OnDestroy");
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            sorted = null;
        }

        // Single-threaded context: posted continuations run inside the next frame on the loop's thread.
        sealed class EngineSynchronizationContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback cb, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;

            internal void Pump()
            {
                for (int pass = 0; pass < 100 && !queue.IsEmpty; pass++)
                {
                    int n = queue.Count;
                    for (int i = 0; i < n && queue.TryDequeue(out var item); i++)
                    {
                        try { item.cb(item.state); } catch (Exception e) { Debug.LogException(e); }
                    }
                }
            }

            internal void Clear() { while (queue.TryDequeue(out _)) { } }
        }
    }
}
