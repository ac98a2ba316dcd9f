/*
 * Reports whether Android audio is playing through speakers, headphones, Bluetooth or something
 * else, using a Java plugin class. Start starts the plugin, registers DispatchRoutingChange as the
 * change observer and reads the initial route. Each later change updates CurrentRouting and raises
 * OnRoutingChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AudioRouting : MonoBehaviour
{
    public enum Routing
    {
        Speakers,
        Headphones,
        Bluetooth,
        Other
    }

    [Serializable]
    public class UnityEventWithRouting : UnityEvent<Routing>
    {
    }

    public UnityEventWithRouting OnRoutingChanged;

    private AndroidJavaClass pluginClass;
    private static AudioRouting instance;
    private static readonly Dictionary<string, Routing> NameToRouting = new Dictionary<string, Routing> {
        {"Speakers", Routing.Speakers},
        {"Headphones", Routing.Headphones},
        {"Bluetooth", Routing.Bluetooth},
        {"Other", Routing.Other}
    };

    public static AudioRouting Instance
    {
        get
        {
            if (instance == null)
            {
                // Found by GameObject name and then cached; returns null while no object named
                // "AudioRouting" exists.
                GameObject go = GameObject.Find("AudioRouting");
                if (go != null)
                {
                    instance = go.GetComponent<AudioRouting>();
                }
            }
            return instance;
        }
    }

    public Routing CurrentRouting { get; private set; }

    private AndroidJavaObject PluginInstance
    {
        get
        {
            return this.pluginClass.GetStatic<AndroidJavaObject>("instance");
        }
    }

    void Start()
    {
        Action<string> observer = this.DispatchRoutingChange;
        Debug.Log("Registering routing observer " + this.name + "." + observer.Method.Name + "\n");
        pluginClass = new AndroidJavaClass("net.mellevel.audio.routing.Routing");
        pluginClass.CallStatic("start", this.name);
        // The observer is identified only by GameObject name and method name, so renaming this
        // object or DispatchRoutingChange breaks the link.
        PluginInstance.Call("setRoutingChangeObserver", new object[] { this.name, observer.Method.Name });
        // Route names must match the dictionary keys exactly; any other string throws
        // KeyNotFoundException here and in DispatchRoutingChange.
        CurrentRouting = NameToRouting[PluginInstance.Call<string>("getRoute")];
    }

    void DispatchRoutingChange(string route)
    {
        Debug.Log("Routing changed to " + route + "\n");
        CurrentRouting = NameToRouting[route];
        OnRoutingChanged.Invoke(NameToRouting[route]);
    }
}
