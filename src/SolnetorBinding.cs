using System;
using System.Collections;

/// <summary>
/// Bridge to the native MIDI-guitar library. No such library is on this platform: it finds no
/// devices, holds no properties and raises no events.
/// </summary>
public static class SolnetorBinding
{
    public static event Action<uint> deviceFound;
    public static event Action<uint> deviceRemoved;
    public static event Action<uint, string, long> deviceUpdated;
    public static event Action<uint, long, int> deviceMIDIMessage;
    public static event Action<string, string> deviceBLEFound;
    public static event Action<string, string> deviceBLERemoved;

    public static bool IsCompatiblePlatform { get { return false; } }

    /// <summary>
    /// Loads the soundfonts and answers the audio performance tier (0, the lowest, here).
    /// </summary>
    public static int InitializeAudio(string[] soundfonts) { return 0; }
    public static void Initialize(int flags) { }
    public static void Uninitialize() { }
    public static void PollMessages() { }
    public static void PauseAudio(bool pause) { }

    public static void ScanBLE(bool scan) { }
    public static void ConnectBLEDevice(string address) { }
    public static void DisconnectBLEDevice(string address) { }

    public static bool HasProperty(uint device, string property) { return false; }
    public static bool HasPropertyValue(uint device, string property) { return false; }
    public static long GetProperty(uint device, string property) { return 0; }
    public static string GetStringProperty(uint device, string property) { return string.Empty; }
    public static bool SetProperty(uint device, string property, long value) { return false; }
    public static bool SetStringProperty(uint device, string property, string value) { return false; }
    public static bool FetchDeviceProperty(uint device, string property) { return false; }
    public static bool GetDeviceProperties(uint device, int flags) { return false; }
    public static ArrayList GetPropertyList(uint device) { return new ArrayList(); }
    public static Hashtable GetPropertySchema(uint device, string property) { return null; }
}
