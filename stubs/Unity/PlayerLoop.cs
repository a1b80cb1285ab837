// Stand-in for the engine's player loop: main-thread continuations, Start, FixedUpdate with physics, the input update, Update, coroutines and destroys, about 60 frames a second.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private const double FrameSeconds = 1.0 / 60.0;
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly HashSet<Object> pendingDestroys = new HashSet<Object>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static MainThreadContext context;
        private static int suspended;
        private static double lastFrame;
        private static double fixedTime;

        public static int frameCount { get; private set; }

        internal static bool IsSuspended => suspended > 0;
        internal static void Suspend() => suspended++;
        internal static void Resume() => suspended--;

        internal static void Register(MonoBehaviour behaviour) => behaviours.Add(behaviour);

        /// <summary>
        /// Makes the calling thread the main thread, with a fresh synchronisation context; work posted
        /// to an earlier context is dropped with the scene it belonged to.
        /// </summary>
        public static void Install()
        {
            context = new MainThreadContext(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>
        /// Destroys every object at once and starts over with an empty world.
        /// </summary>
        internal static void Clear()
        {
            foreach (var root in GameObject.all.Where(g => g.transform.parent == null).ToArray())
                DestroyNow(root);
            GameObject.all.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            Input.Clear();
            Install();
        }

        public static void RunFrame()
        {
            if (context == null || SynchronizationContext.Current != context)
                Install();
            var now = clock.Elapsed.TotalSeconds;
            // Frames and the backlog of fixed steps are capped at 0.1 s; Unity's default
            // Time.maximumDeltaTime is a third of a second.
            var delta = (float)Math.Min(now - lastFrame, 0.1);
            lastFrame = now;
            Time.time = (float)now;
            Time.deltaTime = delta;

            context.RunPosted();

            foreach (var behaviour in behaviours.ToArray())
            {
                if (!behaviour.started && Runs(behaviour))
                {
                    behaviour.started = true;
                    Lifecycle.Send(behaviour, "Start");
                }
            }

            fixedTime = Math.Max(fixedTime, now - 0.1);
            while (fixedTime + Time.fixedDeltaTime <= now)
            {
                fixedTime += Time.fixedDeltaTime;
                // Time.time keeps the frame's value during these steps; inside FixedUpdate Unity
                // returns Time.fixedTime.
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var behaviour in behaviours.ToArray())
                {
                    if (behaviour.started && Runs(behaviour))
                        Lifecycle.Send(behaviour, "FixedUpdate");
                }
                Physics.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = delta;
            Input.Update();

            // No LateUpdate is sent here; Unity sends it to each behaviour after Update.
            foreach (var behaviour in behaviours.ToArray())
            {
                if (behaviour.started && Runs(behaviour))
                    Lifecycle.Send(behaviour, "Update");
            }

            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy)
                    coroutine.done = true;
                else if (coroutine.lastStep != frameCount && coroutine.Ready())
                    coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done);

            // What an OnDestroy destroys in turn goes at the end of the next frame.
            foreach (var obj in pendingDestroys.ToArray())
            {
                pendingDestroys.Remove(obj);
                DestroyNow(obj);
            }

            Input.EndFrame();
            frameCount++;
        }

        private static bool Runs(MonoBehaviour behaviour) => !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        /// <summary>
        /// Runs frames, paced at about 60 a second, until the condition holds or the time runs out.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            var end = clock.Elapsed.TotalSeconds + seconds;
            while (true)
            {
                if (condition())
                    return true;
                if (clock.Elapsed.TotalSeconds > end)
                    return false;
                var frameStart = clock.Elapsed.TotalSeconds;
                RunFrame();
                var rest = FrameSeconds - (clock.Elapsed.TotalSeconds - frameStart);
                if (rest > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }

        public static void RunFor(float seconds) => RunUntil(() => false, seconds);

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in coroutines.Where(c => c.owner == (Object)owner))
                coroutine.done = true;
        }

        internal static void ScheduleDestroy(Object obj) => pendingDestroys.Add(obj);

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject gameObject)
            {
                var tree = gameObject.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
                gameObject.transform.Detach();
                foreach (var node in tree)
                    foreach (var component in node.components.ToArray())
                        Lifecycle.Deactivate(component);
                foreach (var node in tree)
                {
                    foreach (var component in node.components.ToArray())
                        DestroyComponent(component);
                    node.destroyed = true;
                    GameObject.all.Remove(node);
                }
            }
            else if (obj is Component component)
            {
                Lifecycle.Deactivate(component);
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.awoken)
                    Lifecycle.Send(behaviour, "OnDestroy");
                behaviours.Remove(behaviour);
            }
            component.destroyed = true;
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
            private readonly Thread mainThread;

            public MainThreadContext(Thread mainThread)
            {
                this.mainThread = mainThread;
            }

            public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));

            public override void Send(SendOrPostCallback callback, object state)
            {
                if (Thread.CurrentThread == mainThread)
                {
                    callback(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(s =>
                {
                    try
                    {
                        callback(s);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>
            /// Runs what was posted before this frame began; what those post in turn waits for the next frame.
            /// </summary>
            public void RunPosted()
            {
                for (var count = posted.Count; count > 0 && posted.TryDequeue(out var item); count--)
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        [NonSerialized] internal System.Threading.Tasks.Task task;

        public bool isDone => task == null || task.IsCompleted;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal bool done;
        internal int lastStep;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready() => waitingFor switch
        {
            WaitForSeconds => Time.time >= resumeAt,
            AsyncOperation operation => operation.isDone,
            Coroutine other => other.done,
            _ => true,
        };

        internal void Step()
        {
            waitingFor = null;
            lastStep = PlayerLoop.frameCount;
            try
            {
                while (!done)
                {
                    var routine = stack.Peek();
                    if (!routine.MoveNext())
                    {
                        stack.Pop();
                        done = stack.Count == 0;
                        continue;
                    }
                    if (routine.Current is IEnumerator nested)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    waitingFor = routine.Current;
                    if (waitingFor is WaitForSeconds wait)
                        resumeAt = Time.time + wait.seconds;
                    return;
                }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Seconds on the loop's stopwatch with no time scale; Unity's Time.time is scaled by
        /// Time.timeScale.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }
}
