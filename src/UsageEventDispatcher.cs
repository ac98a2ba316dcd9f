/*
 * A process-wide registry that maps usage event names to handlers and calls them by name. The
 * static methods forward to one private instance created on first use. That instance keeps a
 * multicast delegate per name, so every observer added under a name runs, in the order added, and
 * each receives the event name.
 */
using System;
using System.Collections.Generic;

public class UsageEventDispatcher
{
    private static SingletonInstance instance;

    private class SingletonInstance
    {
        private Dictionary<string, Action<string>> eventToAction = new Dictionary<string, Action<string>>();

        public void TriggerUsageEvent(string name)
        {
            // Names never registered, or whose handlers were all removed and left a null entry,
            // are ignored.
            if (eventToAction.ContainsKey(name) && eventToAction[name] != null)
            {
                eventToAction[name](name);
            }
        }

        public void AddObserver(string name, Action<string> action)
        {
            if (!eventToAction.ContainsKey(name))
            {
                eventToAction[name] = action;
            }
            else
            {
                eventToAction[name] += action;
            }
        }

        public void RemoveObserver(string name, Action<string> action)
        {
            if (eventToAction.ContainsKey(name))
            {
                eventToAction[name] -= action;
            }
        }
    }

    public static void TriggerUsageEvent(string name)
    {
        Instance.TriggerUsageEvent(name);
    }

    public static void AddObserver(string name, Action<string> action)
    {
        Instance.AddObserver(name, action);
    }

    public static void RemoveObserver(string name, Action<string> action)
    {
        Instance.RemoveObserver(name, action);
    }

    private static SingletonInstance Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SingletonInstance();
            }

            return instance;
        }
    }
}
