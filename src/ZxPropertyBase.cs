using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ZxPropertyBase, base class for loading & setting any GalmeraDevice or Static Properies
/// </summary>
public class ZxPropertyBase : MonoBehaviour
{
    // Core Property
    public string m_Property;
    public List<string> m_PropertySet = new List<string>();

    // Core Device
    protected bool m_Ready;
    protected long m_Value;
    protected GalmeraDevice m_Device;
    protected GalmeraPropertySchema m_Type;

    // returns null if no Device
    public GalmeraDevice Device { get { return m_Device; } }

    // returns true if Device is specified
    public bool HasDevice {  get { return Device != null;  } }

    // returns true if we have a device & read all properties from it 
    public bool Ready { get { return HasDevice && m_Ready; } }

    public long PropertyValue
    {
        get
        {
            return HasDevice ? Device.GetDeviceProperty(m_Property) : 0;
        }
        set
        {
            if (HasDevice)
                Device.SetDeviceProperty(m_Property, value);
        }
    }

    public void Initialize(GalmeraDevice dev)
    {
        // remove callback from any existing device
        if (HasDevice)
            Device.onDeviceUpdate -= OnPropertyUpdate;

        OnInitialize(dev);

        // register this property to the base list
        if (!string.IsNullOrEmpty(m_Property) && !m_PropertySet.Contains(m_Property))
            m_PropertySet.Add(m_Property);

        m_Device = dev;
        m_Ready = false;

        OnInit();

        if (HasDevice)
        {
            // register to callback for updates to this device
            Device.onDeviceUpdate += OnPropertyUpdate;

            // update this property with the newly set value
            if (!string.IsNullOrEmpty(m_Property) && Device.HasDevicePropertyValue(m_Property))
                DoPropertyUpdate(PropertyValue);
        }
    }

    public void Initialize(GalmeraDevice dev, string prop)
    {
        m_Property = prop;
        Initialize(dev);
    }

    public virtual void OnPropertyUpdate(GalmeraDevice device, string property, long value)
    {
        if (m_PropertySet.Contains(property))
        {
            DoPropertyUpdate(value);
        }
    }

    public virtual void DoPropertyUpdate(long value)
    {
        // update internal value
        m_Value = value;

        // check if device is out of ready state
        if (HasDevice && !m_Ready)
        {
            // here we can push the new schema data
            if (!string.IsNullOrEmpty(m_Property))
                m_Type = Device.GetDevicePropertySchema(m_Property);

            m_Ready = true;

            GlobalUtils.DLog("ZXPropertyBase::DoPropertyUpdate " + m_Property + " - onReady= " + m_Value);
            OnReady(m_Value);
        }
        GlobalUtils.DLog("ZXPropertyBase::DoPropertyUpdate " + m_Property + " - onUpdate= " + m_Value);
        OnUpdate(m_Value);
    }

    public virtual void OnInitialize(GalmeraDevice device)
    {
    }

    public virtual void OnInit()
    {
        return;
    }

    // device has been set and is ready
    public virtual void OnReady(long value)
    {
        return;
    }

    // there has been an update from the device
    public virtual void OnUpdate(long value)
    {
        return;
    }

    public virtual void Awake()
    {
        Initialize(null);
    }

    public virtual void Start()
    {
        Initialize(DeviceManager.Instance.CurrentDevice);

        DeviceManager.Instance.onDeviceSelected -= Initialize;
        DeviceManager.Instance.onDeviceSelected += Initialize;
    }

    protected virtual void OnEnable()
    {
        Initialize(DeviceManager.Instance.CurrentDevice);

        DeviceManager.Instance.onDeviceSelected -= Initialize;
        DeviceManager.Instance.onDeviceSelected += Initialize;
    }

    protected virtual void OnDisable()
    {
        DeviceManager.Instance.onDeviceSelected -= Initialize;

        if (HasDevice)
            Device.onDeviceUpdate -= OnPropertyUpdate;
    }
}
