using System;
using System.Collections.Generic;
using UnityEngine;

namespace Peldevio.Usage
{
    /// <summary>
    /// Dispatches usage events that trigger usage definitions to be invoked.
    /// A usage event is a simple string.
    ///
    /// Usage sequences define how different states of the app interact with
    /// usage events.
    ///
    /// Knowledge of the usage event dispatcher and the string names is spread
    /// out in different places.
    /// </summary>
    public class UsageEventDispatcher
    {
        static SingletonInstance instance;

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

        static SingletonInstance Instance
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

        class SingletonInstance
        {
            Dictionary<string, Action<string>> eventToAction = new Dictionary<string, Action<string>>();

            public void TriggerUsageEvent(string name)
            {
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
    }
}
