/*
 * Runs actions on the main thread: other threads queue them with ExecuteInUpdate (or wrap a
 * callback with Action), and the queue is drained in Update by the one instance Begin creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityThread : MonoBehaviour
{
    private static UnityThread instance;
    private static readonly List<System.Action> queue = new List<System.Action>();
    private readonly List<System.Action> running = new List<System.Action>();

    public static void Begin(bool persistent = false)
    {
        if (instance != null)
        {
            return;
        }
        var go = new GameObject("UnityThread");
        if (persistent)
        {
            DontDestroyOnLoad(go);
        }
        instance = go.AddComponent<UnityThread>();
    }

    public static void ExecuteInUpdate(System.Action action)
    {
        if (action == null)
        {
            throw new ArgumentNullException("action");
        }
        lock (queue)
        {
            queue.Add(action);
        }
    }

    public static Action<T> Action<T>(Action<T> action)
    {
        return (T arg) => ExecuteInUpdate(() => action(arg));
    }

    private void Update()
    {
        lock (queue)
        {
            running.AddRange(queue);
            queue.Clear();
        }
        foreach (var action in running)
        {
            action();
        }
        running.Clear();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
