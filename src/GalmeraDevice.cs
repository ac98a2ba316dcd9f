/*
 * Wraps one hardware instrument, identified by a numeric ID, and forwards every property read and
 * write to SolnetorBinding. Only capo, tuning, tutor mode and the connection and readiness flags
 * are cached here. Property changes arrive through OnDevicePropertyUpdate, which refreshes those
 * caches, runs the connect, schema-load and ready steps in that order, and then raises
 * onDeviceUpdate. MIDI words arrive through OnMIDIMessage, which turns control changes into
 * button, battery, fret and string events.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class GalmeraDevice
{
    public enum HWType
    {
        Unknown = 0,
        Solnetor = 1,
        PUC = 2,
    }

    public enum Solnetor_HWRevType
    {
        Unknown = 0,
        WiFi_Piezo = 1,
        WiFi_Magnetic = 2,
        BLE_Piezo = 3,
        BLE_Magnetic = 4,
    }

    public enum Solnetor_ConnectionType
    {
        Unknown = 0,
        Wifi = 1,
        BT = 2,
        USB = 3
    }

    public enum PUC_HWRevType
    {
        Unknown = 0,
        WiFi_DINOnly = 1,
        WiFi_USBProto = 2,
        WiFi_USB = 3,
        BLE_USB = 4,
    }

    public enum solnetor_SchemaFlags
    {
        SF_ENGINEERING = 1,
        SF_ADVANCED = 2,
        SF_CRITICAL = 4,
        SF_BETA = 8,

        SF_NEVERSHOW = 16,

        SF_WIFIONLY = 32,
        SF_BTONLY = 64,
    }

    public delegate void DeviceUpdateDelegate(GalmeraDevice device, string property, long value);
    public delegate void MIDIMessageDelegate(GalmeraDevice device, long tstamp, int msg);
    public delegate void FretMessageDelegate(GalmeraDevice device, long tstamp, int str, int fret);
    public delegate void StringMessageDelegate(GalmeraDevice device, long tstamp, int strNum, int fretNum, bool stateOn);
    public delegate void BatteryMessageDelegate(GalmeraDevice device, long tstamp, int value);
    public delegate void ButtonMessageDelegate(GalmeraDevice device, long tstamp, DPAD.BUTTON btn, bool stateOn);

    // Device Parameters
    public static int kGetAllDeviceProperties = 255;

    // Private Members
    // Device Properties
    private uint m_DeviceID;
    private string m_Name;
    private bool m_IsReady = false;
    private bool m_IsConnected = false;
    private bool m_IsSchemaLoaded = false;

    /// <summary>
    /// These caches change only in the constructor or in OnDevicePropertyUpdate, so a setter below
    /// leaves them unchanged until the device reports the new value.
    /// </summary>
    private int m_Capo = 0;
    private long m_Tuning = kDefaultTuning;
    private int m_TutorMode = 0;

    // Dictionary of Device Property Schema
    Dictionary<string, GalmeraPropertySchema> m_PropertySchema = new Dictionary<string, GalmeraPropertySchema>();
    
    // Constructor
    public GalmeraDevice(uint _devID)
    {
        // The ID must be set first, because every read below passes it to the binding. A property
        // the binding lacks leaves its field at 0 or empty.
        m_DeviceID = _devID;
        m_Name = GetDeviceStringProperty("internal_Name");

        m_Capo = (int)GetDeviceProperty("TRANSPSE");
        m_Tuning = GetDeviceProperty("internal_Tuning");
        m_TutorMode = (int)GetDeviceProperty("TUTOR_MD");
    }

    // Events
    public event DeviceUpdateDelegate onDeviceUpdate;
    public event MIDIMessageDelegate onMIDIMessage;
    public event FretMessageDelegate onFretMessage;
    public event StringMessageDelegate onStringMessage;
    public event BatteryMessageDelegate onBatteryMessage;
    public event ButtonMessageDelegate onButtonMessage;

    // Standard Device Properties
    public uint ID { get { return m_DeviceID; } }
    public string Name { get { return m_Name; } }

    public bool IsReady { get { return m_IsReady; } }
    public bool IsConnected { get { return m_IsConnected; } }
    public bool IsSchemaLoaded { get { return m_IsSchemaLoaded; } }

    public bool isSolnetor { get { return (HardwareType == HWType.Solnetor); } }
    public bool isPUC { get { return (HardwareType == HWType.PUC); } }
    public bool isBLE { get { return (ConnectionType == Solnetor_ConnectionType.BT); } }

    public HWType HardwareType { get { return (HWType)GetDeviceProperty("HWDEVTYP"); } }
    public int HardwareRevision { get { return (int)GetDeviceProperty("HWDEVVER"); } }
    public Solnetor_ConnectionType ConnectionType { get { return (Solnetor_ConnectionType)GetDeviceProperty("internal_ConnectionType"); } }
    /// <summary>
    /// Three properties, each holding two bytes of the six-byte hardware address, in address order.
    /// </summary>
    readonly string[] kMACAddressProperties = { "MAC__0_1", "MAC__2_3", "MAC__4_5" };
    public float FirmwareVersion
    {
        get
        {
            float version = 0.0f;
            // Formats "major.minor" with the minor part padded to three digits and parses it
            // invariantly. Major 1 and minor 5 give "1.005", and minor 12 gives 1.012f. A failed
            // parse returns 0.
            float.TryParse(string.Format(CultureInfo.InvariantCulture, "{0}.{1:D3}", (int)GetDeviceProperty("FWREVMAJ"), (int)GetDeviceProperty("FWREVMIN")), NumberStyles.Float, CultureInfo.InvariantCulture, out version);
            return version;
        }
    }

    public List<byte> MACAddress
    {
        get
        {
            List<byte> list = new List<byte>();
            foreach (string s in kMACAddressProperties)
            {
                // The earlier address byte sits in bits 8 to 15, so a value of 0x1A2B adds 0x1A
                // and then 0x2B.
                int p = (int)GetDeviceProperty(s);
                list.Add((byte)((p >> 8) & 0xff));
                list.Add((byte)(p & 0xff));
            }
            return list;
        }
    }

    public string MACAddressString
    {
        get
        {
            // BitConverter joins the bytes as upper-case hex pairs with dashes, and each dash
            // becomes a colon, as in "1A:2B:3C:4D:5E:6F".
            return BitConverter.ToString(MACAddress.ToArray()).Replace("-", ":");
        }
    }

    public string UUID
    {
        get
        {
            return this.Name + this.MACAddressString;
        }
    }

    public string BLEAddress
    {
        get
        {
            return GetDeviceStringProperty("internal_BLEAddress");
        }
    }

    // Synthesizer Properties
    public int SynthPatch
    {
        get { return (int)GetDeviceProperty("internal_SynthPatch"); }
        set
        {
            SolnetorBinding.SetProperty(m_DeviceID, "internal_SynthPatch", value);
        }
    }
    public int SynthVolume
    {
        get { return (int)GetDeviceProperty("internal_SynthVolume"); }
        set
        {
            SolnetorBinding.SetProperty(m_DeviceID, "internal_SynthVolume", value);
        }
    }

    // Settings Properties
    public int Capo
    {
        get
        {
            // Any nonzero tutor mode reports the capo as 0, while the device value stays
            // untouched.
            return m_TutorMode == 0 ? m_Capo : 0;
        }
        set
        {
            // Only sends the value; Capo keeps returning the old cache until a TRANSPSE update
            // arrives.
            SetDeviceProperty("TRANSPSE", value);
        }
    }

    public long Tuning
    {
        get
        {
            // Same rule as Capo: any nonzero tutor mode reports the default tuning instead of the
            // cached one.
            return m_TutorMode == 0 ? m_Tuning : kDefaultTuning;
        }
        set
        {
            SetDeviceProperty("internal_Tuning", value);
        }
    }

    // kDevTutorMode_Off.. kDevTutorMode_LeadPractice
    public int TutorMode
    {
        get
        {
            return m_TutorMode;
        }
        set
        {
            SetDeviceProperty("TUTOR_MD", value);
        }
    }

    // Default tuning is E A D G B E as 8-bit MIDI notes, low string in the lowest byte
    public static long kDefaultTuning = 70623073283368L;

    public bool isTransposed
    {
        // Uses the effective getters, so this is always false while tutor mode is on.
        get { return Tuning != kDefaultTuning || Capo != 0; }
    }

    // Device Events / Message Handling

    // Public Methods
    public bool DeviceEquals(GalmeraDevice device)
    {
        return device != null ? device.ID == ID : false;
    }

    public bool HasDeviceProperty(string _prop)
    {
        return SolnetorBinding.HasProperty(m_DeviceID, _prop);
    }

    public bool HasDevicePropertyValue(string _prop)
    {
        return SolnetorBinding.HasPropertyValue(m_DeviceID, _prop);
    }

    public long GetDeviceProperty(string _prop)
    {
        // A missing property yields 0, so without HasDeviceProperty an absent property looks the
        // same as one whose value is 0.
        return HasDeviceProperty(_prop) ? SolnetorBinding.GetProperty(m_DeviceID, _prop) : 0;
    }

    public string[] GetDevicePropertyList()
    {
        ArrayList arr = SolnetorBinding.GetPropertyList(m_DeviceID);
        return arr.ToArray(typeof(string)) as string[];
    }

    public string GetDeviceStringProperty(string _prop)
    {
        return HasDeviceProperty(_prop) ? SolnetorBinding.GetStringProperty(m_DeviceID, _prop) : string.Empty;
    }

    public bool SetDeviceProperty(string _prop, long _val)
    {
        return SolnetorBinding.SetProperty(m_DeviceID, _prop, _val);
    }

    public bool SetDeviceStringProperty(string _prop, string _val)
    {
        return SolnetorBinding.SetStringProperty(m_DeviceID, _prop, _val);
    }

    public bool FetchDeviceProperty(string _prop)
    {
        return SolnetorBinding.FetchDeviceProperty(m_DeviceID, _prop);
    }

    public GalmeraPropertySchema GetDevicePropertySchema(string _prop)
    {
        if (HasDeviceProperty(_prop))
        {
            // Numeric table entries are cast through double to int, so 255.0 becomes 255. A table
            // without "CCCode" builds no schema, and the method returns null.
            Hashtable tbl = SolnetorBinding.GetPropertySchema(m_DeviceID, _prop);
            if (tbl != null && tbl.ContainsKey("CCCode"))
            {
                GalmeraPropertySchema schema = new GalmeraPropertySchema(tbl["CCCode"] as string);
                schema.mDescription = tbl.ContainsKey("Description") ? tbl["Description"] as string : schema.mProperty;
                schema.mCategory = tbl.ContainsKey("Category") ? tbl["Category"] as string : "NONE____";
                schema.mTransferType = tbl.ContainsKey("TransferType") ? (int)(double)tbl["TransferType"] : 0;
                schema.mTreatmentType = tbl.ContainsKey("TreatmentType") ? (int)(double)tbl["TreatmentType"] : 0;
                // Missing range entries default to 0 to 255 with step 1, and a missing category
                // becomes "NONE____".
                schema.mRangeHi = tbl.ContainsKey("RangeHi") ? (int)(double)tbl["RangeHi"] : 255;
                schema.mRangeLo = tbl.ContainsKey("RangeLo") ? (int)(double)tbl["RangeLo"] : 0;
                schema.mRangeStep = tbl.ContainsKey("RangeStep") ? (int)(double)tbl["RangeStep"] : 1;
                schema.mFlags = tbl.ContainsKey("Flags") ? (int)(double)tbl["Flags"] : 0;
                schema.mSortOrder = tbl.ContainsKey("SortOrder") ? (int)(double)tbl["SortOrder"] : 0;

                return schema;
            }
        }
        return null;
    }

    public GalmeraPropertySchema GetPropertySchema(string _prop)
    {
        // Reads only the cache filled by OnSchemaLoaded, so it returns null before the schema
        // loads, for unknown names, and where no schema could be built.
        if(m_PropertySchema.ContainsKey(_prop))
        {
            return m_PropertySchema[_prop];
        }
        return null;
    }

    public void UpdateBatteryLevel()
    {
        if (IsReady && onDeviceUpdate != null)
        {
            onDeviceUpdate(this, "BATT_PCT", GetDeviceProperty("BATT_PCT"));
        }
    }

    public bool OnDeviceConnected()
    {
        // Notify Plugin to Sync the Properties (IsReady will be sent on finish the sync)
        GlobalUtils.DLog("GalmeraDevice::OnDeviceConnected: " + m_Name);
        // Returns whether the binding accepted the request, not the outcome of the sync.
        return SolnetorBinding.GetDeviceProperties(m_DeviceID, kGetAllDeviceProperties);
    }

    public void OnSchemaLoaded()
    {
        GlobalUtils.DLog("GalmeraDevice::OnSchemaLoaded: " + m_Name);
        // Initialize Property Schema
        string[] list = GetDevicePropertyList();
        if (list != null)
        {
            foreach (string prop in list)
            {
                // Existing entries are kept, so a repeat call adds only new properties and never
                // refreshes older schemas.
                if (!m_PropertySchema.ContainsKey(prop))
                {
                    m_PropertySchema.Add(prop, GetDevicePropertySchema(prop));
                }
            }
        }
    }

    /// <summary>
    /// Runs on each transition into the ready state and sends patch 0 to the binding.
    /// </summary>
    public void OnDeviceReady()
    {
        // reset synth patch
        SynthPatch = 0;
    }

    public void UpdateProperties()
    {
        // Replays the binding's current connect and ready values through the normal update path.
        // Values of 0 are skipped, so this can only raise those flags, never clear them.
        long isConnected = GetDeviceProperty("internal_IsConnected");
        long isReady = GetDeviceProperty("internal_IsReady");

        if (isConnected > 0) OnDevicePropertyUpdate("internal_IsConnected", isConnected);
        if (isReady > 0) OnDevicePropertyUpdate("internal_IsReady", isReady);
    }

    public void OnDevicePropertyUpdate(string property, long value)
    {
        GlobalUtils.DLog("OnDevicePropertyUpdate: " + m_Name + " property: " + property + " value: " + value);
        switch (property)
        {
            // Unity-side Properties
            case "internal_IsConnected":
                // Acts only when the flag changes, so repeated connected updates do not restart
                // the sync, and a disconnect just clears the flag.
                if (m_IsConnected != value > 0)
                {
                    m_IsConnected = value > 0;
                    if (m_IsConnected)
                        OnDeviceConnected();
                }
                break;
            // One value carries two levels: above 1 means schema loaded, above 2 means ready. A
            // value of 3 runs OnSchemaLoaded then OnDeviceReady, 2 runs only OnSchemaLoaded, and
            // falling to 1 clears both flags with no callbacks.
            case "internal_IsReady":
                if (m_IsSchemaLoaded != value > 1)
                {
                    m_IsSchemaLoaded = value > 1;
                    if (m_IsSchemaLoaded)
                        OnSchemaLoaded();
                }
                if (m_IsReady != value > 2)
                {
                    m_IsReady = value > 2;
                    if (m_IsReady)
                        OnDeviceReady();
                }
                break;

            // Solnetor Properties
            case "TRANSPSE":
                m_Capo = (int)value;
                break;
            case "internal_Tuning":
                m_Tuning = value;
                break;
            case "TUTOR_MD":
                m_TutorMode = (int)value;
                break;
        }
        // Raised for every property, including ones the switch ignores, and only after the caches
        // have changed.
        if (onDeviceUpdate != null)
            onDeviceUpdate(this, property, value);
    }

    public void OnMIDIMessage(long tstamp, int msg)
    {
        // The status byte sits in bits 16 to 23, the controller in bits 8 to 14 and the data value
        // in bits 0 to 6. For 0xB26F05 that gives status 0xB2, controller 0x6F and value 5.
        int ch = ((msg >> 16) & 0xff);
        int cc = ((msg >> 8) & 0x7f);
        int val = (msg & 0x7f);

        GlobalUtils.DLog("GalmeraDevice::OnMIDIMessage: " + m_Name + " msg= " + msg);

        // check for specific incoming Messages
        int midiCmd = ch & 0xF0;
        // An upper nibble of 0xB0 marks a MIDI control change. The lower nibble, the channel, is
        // used below as the string number.
        if (midiCmd == 0xB0)
        {
            // AN CC was received
            switch (cc)
            {
                // solnetor device button
                case (16):
                    if (onButtonMessage != null)
                        onButtonMessage(this, tstamp, DPAD.BUTTON.SELECT, val>0);
                    break;
                case (17):
                    if (onBatteryMessage != null)
                        onBatteryMessage(this, tstamp, val);
                    break;
                case (18):
                    if (onButtonMessage != null)
                        onButtonMessage(this, tstamp, DPAD.BUTTON.MUTE, val>0);
                    break;
                // directional controls
                case (80):
                case (81):
                case (82):
                case (83):
                    if (onButtonMessage != null)
                        onButtonMessage(this, tstamp, (DPAD.BUTTON)(1 << (cc - 79)), val > 0);
                    break;
                // single fret update
                case (0x6f):
                    // The data value is the fret, so 0xB26F05 reports string 2 at fret 5.
                    if (onFretMessage != null)
                        onFretMessage(this, tstamp, ch & 0xf, val);
                    break;
                // single string update
                case (0x70):
                case (0x71):
                    if (onStringMessage != null)
                        onStringMessage(this, tstamp, ch & 0xf, val, (cc == 0x70));
                    break;

                default:
                    break;
            }
        }

        // Every message is also forwarded raw, whether or not it was decoded above.
        if (onMIDIMessage != null)
            onMIDIMessage(this, tstamp, msg);
    }
}
