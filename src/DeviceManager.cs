/*
 * Keeps the scene's single list of devices reported by the native SolnetorBinding layer, and
 * routes the selected device's messages into Unity events. Start runs a coroutine that first
 * copies the bundled soundfont into persistentDataPath and then calls Initialize. Initialize hooks
 * the binding callbacks, loads every .sf2 found, starts audio and the binding, and raises
 * onInitialized. Found, removed, updated and MIDI callbacks are matched to list entries by
 * endpoint ID. ConnectDevice chooses the current device and turns its string and fret messages
 * into onChangeFretWithString and onStrokeFretWithString, always with the fret first and the
 * string second.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using UnityEngine.SceneManagement;

public class DeviceManager : MonoBehaviour
{
    /// <summary>
    /// Marked Serializable so the two events can be wired in the Inspector; both are invoked as
    /// (fret, string).
    /// </summary>
    [Serializable]
    public class SolnetorEvent : UnityEvent<int, int>
    {	
    }

    public enum AudioPerformance
    {
        Poor = 0,
        Good = 1,
        Best = 2
    };

    private static DeviceManager _instance = null;

    /// <summary>
    /// Returns the instance stored by Awake. Before Awake, or after that object is destroyed, it
    /// returns the first DeviceManager found in the scene, or null if there is none.
    /// </summary>
    public static DeviceManager Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(DeviceManager)) as DeviceManager;
            }
            return _instance;
        }
    }

    public SolnetorEvent onChangeFretWithString;
    public SolnetorEvent onStrokeFretWithString;

    public const int m_DeviceMask = 2;

    public const int m_ConnectionTypeMask = 12;

    private int m_CurrentFretsPlaying = 0x00FFFFFF; // mute string 0,1,2,3,4,5 for fret value

    private GalmeraDevice m_SelectedDevice;
    public GalmeraDevice CurrentDevice
    {
        get { return m_SelectedDevice; }
        set
        {
            // Assigning the device that is already current changes nothing and raises no
            // onDeviceSelected; null is accepted and means no device.
            if (m_SelectedDevice != value)
            {
                m_SelectedDevice = value;
                if (onDeviceSelected != null)
                    onDeviceSelected(m_SelectedDevice);
            }
        }
    }

    public bool IsAnyDeviceTransposed
    {
        get
        {
            // Checks every listed device, not only the current one.
            return (m_DeviceList.Find(x => x.isTransposed) != null);
        }
    }

    public bool HasDevice
    {
        get { return (CurrentDevice != null); }
    }

    public bool IsDeviceReady
    {
        // False while no device is selected, so callers need no separate null check.
        get { return HasDevice ? CurrentDevice.IsReady : false; }
    }

    public bool IsDeviceAvailable
    {
        get { return CurrentDeviceList.Count > 0; }
    }

    private List<GalmeraDevice> m_DeviceList = new List<GalmeraDevice>();
    public List<GalmeraDevice> CurrentDeviceList
    {
        get { return m_DeviceList; }
    }

    private AudioPerformance m_AudioPerformance;
    public AudioPerformance Performance
    {
        get { return m_AudioPerformance; }
    }

    private bool m_IsInitialized = false;
    public bool IsInitialized
    {
        get { return m_IsInitialized; }
    }

    public event System.Action onInitialized;
    public event System.Action onReady;
    public event System.Action<GalmeraDevice> onDeviceAdded;
    public event System.Action<GalmeraDevice> onDeviceRemoved;
    public event System.Action<GalmeraDevice> onDeviceSelected;
    public event System.Action<GalmeraDevice, string, long> onDevicePropertyChanged;

    protected GalmeraDevice GetDeviceInfo(uint _devID)
    {
        // Returns the first device whose ID equals the endpoint, or null for an unknown endpoint;
        // callers treat null as ignore or add.
        return m_DeviceList.Find(x => x.ID.Equals(_devID));
    }

    public GalmeraDevice GetAvailableDevice()
    {
        // Returns the earliest discovered device still listed, since OnDeviceFound appends and
        // removal keeps the order; null on an empty list.
        return IsDeviceAvailable ? CurrentDeviceList[0] : null;
    }

    public void ConnectDevice(GalmeraDevice device)
    {
        // The old device's handlers are detached before the swap, or it would keep driving the
        // fret and string events after another device is chosen. Reconnecting the current device
        // detaches and then reattaches once, so its handlers are not doubled.
        if (HasDevice)
        {
            GlobalUtils.DLog("Disconnect device " + CurrentDevice.Name + "\n");
            CurrentDevice.onDeviceUpdate -= OnDeviceUpdate;
            CurrentDevice.onStringMessage -= OnStringMessage;
            CurrentDevice.onFretMessage -= OnFretMessage;
        }
        
        // Passing null leaves no device connected, and the block below is skipped.
        CurrentDevice = device;
        
        if (HasDevice)
        {
            GlobalUtils.DLog("Connect device " + CurrentDevice.Name + "\n");
            CurrentDevice.onDeviceUpdate += OnDeviceUpdate;
            CurrentDevice.onStringMessage += OnStringMessage;
            CurrentDevice.onFretMessage += OnFretMessage;
            
            CurrentDevice.SynthPatch = 0;
            CurrentDevice.SynthVolume = 200;
        }
        // Tracked frets are reset on every call, including disconnects, so strings held on the
        // previous device are not carried over.
        m_CurrentFretsPlaying = 0x00FFFFFF;
    }

    private void OnDeviceUpdate(GalmeraDevice device, string property, long value)
    {
        // Only the current device is subscribed, so onReady fires when that device reports
        // internal_IsReady and is ready at that moment.
        if (property == "internal_IsReady" && device.IsReady && onReady != null)
            onReady();
    }

    //--------------------------------------------------------------------------
    // Fret Message Handler
    //--------------------------------------------------------------------------
    void OnFretMessage(GalmeraDevice device, long tstamp, int str, int fret)
    {
        if (IsDeviceReady)
        {
            // Listeners get the arguments in (fret, string) order, the reverse of this handler.
            // Messages are dropped while the device is not ready.
            onChangeFretWithString.Invoke(fret, str);
        }
    }
    //--------------------------------------------------------------------------
    // String Message Handler
    //--------------------------------------------------------------------------
    void OnStringMessage(GalmeraDevice device, long tstamp, int strNum,
                         int fretNum, bool stateOn)
    {
        if (IsDeviceReady)
        {
            // The tracked fret state is updated for both press and release, but listeners hear
            // only presses.
            FretActiveMessage(strNum, fretNum, stateOn ? 1 : 0);
            if (stateOn)
            {
                onStrokeFretWithString.Invoke(fretNum, strNum);
            }
        }
    }
    //--------------------------------------------------------------------------
    // Keep track of open/played strings
    //--------------------------------------------------------------------------	
    void FretActiveMessage(int str, int fret, int on)
    {
        // A press records the fret. A release clears the string only if the released fret is the
        // one recorded, so after pressing fret 3 and then 5 on one string, releasing 3 leaves 5 in
        // place.
        if (on > 0)
        {
            MIDIUtils.SetFretOnString(ref m_CurrentFretsPlaying, str, fret);
        }
        else
        {
            if (MIDIUtils.GetFretOnString(m_CurrentFretsPlaying, str) == fret)
            {
                MIDIUtils.SetFretOnString(ref m_CurrentFretsPlaying, str, 15);	// string off/not playing
            }
        }
        fret = MIDIUtils.GetFretOnString(m_CurrentFretsPlaying, str);
    }

    void Awake()
    {
        // Stored here so Instance needs no scene search after Awake.
        _instance = this;
        m_DeviceList.Clear();
    }

    void Start()
    {
        GlobalUtils.DLog("DeviceManager::Start");
        // Initialization waits for the copy, because Initialize is called at the end of this
        // coroutine and not here.
        StartCoroutine(CopySoundfontsToSharedFolder());
    }

    /// <summary>
    /// Called once, from the end of the copy coroutine. Handlers are attached before the binding is
    /// initialized, so any callback it delivers from then on reaches this manager.
    /// </summary>
    void Initialize()
    {
        // register for x-platform event callbacks
        SolnetorBinding.deviceFound += this.OnDeviceFound;
        SolnetorBinding.deviceRemoved += this.OnDeviceRemoved;
        SolnetorBinding.deviceUpdated += this.OnDevicePropertyUpdated;
        SolnetorBinding.deviceMIDIMessage += this.OnDeviceMIDIMessage;

        // Register soundsfonts with audio system
        List<string> lAudioProfilesToLoad = new List<string>();
        {
            // Both folders are searched at top level only, so a soundfont present in both is
            // passed twice. Where streamingAssetsPath is not a plain directory, such as inside an
            // Android package, Directory.Exists is false and only the copies made by the coroutine
            // are found.
            if (System.IO.Directory.Exists(Application.streamingAssetsPath))
            {
                foreach (string file in System.IO.Directory.GetFiles(Application.streamingAssetsPath, "*.sf2", System.IO.SearchOption.TopDirectoryOnly))
                {
                    lAudioProfilesToLoad.Add(file);
                }
            }
        }
        {
            if (System.IO.Directory.Exists(Application.persistentDataPath))
            {
                foreach (string file in System.IO.Directory.GetFiles(Application.persistentDataPath, "*.sf2",
                                                                     System.IO.SearchOption.TopDirectoryOnly))
                {
                    lAudioProfilesToLoad.Add(file);
                }
            }
        }

        // The result is cast to AudioPerformance; a value outside 0 to 2 becomes an unnamed enum
        // value.
        m_AudioPerformance = (AudioPerformance)(int)SolnetorBinding.InitializeAudio(lAudioProfilesToLoad.ToArray());

        SolnetorBinding.Initialize(786434);

        // Set only after audio and the binding are started, so onInitialized listeners already see
        // IsInitialized as true.
        m_IsInitialized = true;

        if (onInitialized != null)
            onInitialized();
    }

    void Update()
    {
        // Polled once per frame on Unity's main thread.
        SolnetorBinding.PollMessages();
    }

    void OnDeviceMIDIMessage(uint endPt, long tstamp, int msg)
    {
        GlobalUtils.DLog("OnDeviceMIDIMessage: " + endPt + " msg: " + msg);
        // MIDI data for endpoints not in the list is dropped; known devices receive the raw
        // message and timestamp.
        var device = GetDeviceInfo(endPt);
        if (device != null)
        {
            device.OnMIDIMessage(tstamp, msg);
        }
    }

    void OnDeviceFound(uint endPt)
    {
        GlobalUtils.DLog("OnDeviceFound: " + endPt);

        var device = GetDeviceInfo(endPt);
        // A second report for a known endpoint is ignored. onDeviceAdded listeners run before
        // UpdateProperties, so they may see the device before its properties arrive.
        if (device == null)
        {
            device = new GalmeraDevice(endPt);
            m_DeviceList.Add(device);
            GlobalUtils.DLog("MIDIDeviceFound: adding device " + device.Name);
            if (onDeviceAdded != null)
                onDeviceAdded(device);

            device.UpdateProperties();
        }
    }

    void OnDeviceRemoved(uint endPt)
    {
        GlobalUtils.DLog("OnDeviceRemoved: " + endPt);

        var device = GetDeviceInfo(endPt);
        // Only the list changes; if this device was CurrentDevice, it stays selected and
        // subscribed.
        if (device != null)
        {
            m_DeviceList.Remove(device);
            GlobalUtils.DLog("MIDIDeviceRemoved: removing device " + device.Name);
            if (onDeviceRemoved != null)
                onDeviceRemoved(device);
        }
    }

    void OnDevicePropertyUpdated(uint endPt, string property, long value)
    {
        GlobalUtils.DLog("OnDevicePropertyUpdated: " + endPt + " property: " + property + " value: " + value);

        var device = GetDeviceInfo(endPt);
        if (device != null)
        {
            // The device applies the value before onDevicePropertyChanged listeners are told, so
            // they read the new state.
            device.OnDevicePropertyUpdate(property, value);
            if (onDevicePropertyChanged != null)
                onDevicePropertyChanged(device, property, value);
        }
    }

    void OnApplicationQuit()
    {
        // Handlers are detached before Uninitialize, so binding callbacks during shutdown no
        // longer reach this manager.
        SolnetorBinding.deviceFound -= this.OnDeviceFound;
        SolnetorBinding.deviceRemoved -= this.OnDeviceRemoved;
        SolnetorBinding.deviceUpdated -= this.OnDevicePropertyUpdated;
        SolnetorBinding.deviceMIDIMessage -= this.OnDeviceMIDIMessage;

        SolnetorBinding.Uninitialize();
    }

    public IEnumerator CopySoundfontsToSharedFolder()
    {
        // Waits one frame before starting.
        yield return null;
        
        string[] sf2files = { "000_SingleLayerAcoustic.sf2" };
        
        foreach (string file in sf2files)
        {
            string dstPath = Path.Combine(Application.persistentDataPath, file);
            // An existing file is kept, so the copy happens only on the first run or after the
            // file is deleted.
            if (!File.Exists(dstPath))
            {
                // Read through WWW because streaming assets may not be reachable with File APIs on
                // every platform.
                WWW www = new WWW(Path.Combine(Application.streamingAssetsPath, file));
                
                yield return www;
                
                // On a read or write error nothing is saved. Initialize still runs below, just
                // without this file in persistentDataPath.
                if (www.error != null)
                {
                    Debug.LogError("WWW.LoadFromCacheOrDownload: Error downloading file " + www.url);
                } else
                {
                    try
                    {
                        using (var f = File.Create(dstPath))
                        {
                            f.Write(www.bytes, 0, www.bytes.Length);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Error writing file " + dstPath + ": " + e.Message);
                    }
                }
            }
        }
        
        // Runs whether or not each copy succeeded.
        Initialize();
    }
}
