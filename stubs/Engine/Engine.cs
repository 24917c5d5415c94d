// Stands in for the Unity engine's own loop, which no API shows: it keeps the scene's objects, runs
// the frames (Start, Update, coroutines) and gives them a main thread whose SynchronizationContext
// keeps what async code posts for the next frame. start/ and the tests drive it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;

public static class Engine
{
    internal static readonly List<Transform> roots = new List<Transform>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
    static readonly FrameContext context = new FrameContext();
    static Action build;
    internal static bool reload;
    internal static int frameCount;

    /// <summary>
    /// The input field that typed text goes to, set by ActivateInputField.
    /// </summary>
    public static TMP_InputField FocusedField { get; internal set; }

    /// <summary>
    /// Empties the scene and runs build, which creates its objects.
    /// </summary>
    public static void LoadScene(Action build)
    {
        Engine.build = build;
        roots.Clear();
        coroutines.Clear();
        started.Clear();
        FocusedField = null;
        build();
    }

    public static void Frame(float deltaTime)
    {
        SynchronizationContext previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            context.Run();
            List<MonoBehaviour> behaviours = ActiveObjects().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.gameObject.activeInHierarchy && started.Add(behaviour))
                {
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.gameObject.activeInHierarchy && started.Contains(behaviour))
                {
                    Call(behaviour, "Update");
                }
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(coroutine);
                }
                else if (coroutine.ready)
                {
                    coroutine.Step();
                    if (coroutine.done)
                    {
                        coroutines.Remove(coroutine);
                    }
                }
            }
            Input.EndFrame();
            if (reload)
            {
                reload = false;
                LoadScene(build);
            }
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    public static void Quit()
    {
        foreach (GameObject obj in ActiveObjects())
        {
            foreach (MonoBehaviour behaviour in obj.components.OfType<MonoBehaviour>())
            {
                Call(behaviour, "OnApplicationQuit");
            }
        }
    }

    /// <summary>
    /// Every object in the scene whose parents are all active, parents first.
    /// </summary>
    public static List<GameObject> ActiveObjects()
    {
        var found = new List<GameObject>();
        void Walk(List<Transform> level)
        {
            foreach (Transform transform in level.ToList().Where(t => t.gameObject.activeSelf))
            {
                found.Add(transform.gameObject);
                Walk(transform.children);
            }
        }
        Walk(roots);
        return found;
    }

    static void Call(MonoBehaviour behaviour, string method) =>
        behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);

    class FrameContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));

        /// <summary>
        /// Runs what was posted before this frame; what that posts waits for the next one.
        /// </summary>
        public void Run()
        {
            for (int count = posted.Count; count > 0 && posted.TryDequeue(out var item); count--)
            {
                item.Item1(item.Item2);
            }
        }
    }
}
