using System;
using System.Collections.Concurrent;
using UnityEngine;

/// <summary>
/// Runs actions queued from any thread on the main thread, in its Update. Instance() must first be called
/// from the main thread, which makes its object.
/// </summary>
public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static UnityMainThreadDispatcher instance;
    private readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();

    public static UnityMainThreadDispatcher Instance()
    {
        if (instance == null)
        {
            instance = new GameObject("UnityMainThreadDispatcher").AddComponent<UnityMainThreadDispatcher>();
        }

        return instance;
    }

    public void Enqueue(Action action)
    {
        actions.Enqueue(action);
    }

    private void Update()
    {
        while (actions.TryDequeue(out var action))
        {
            action();
        }
    }
}
