using UnityEngine;

/// <summary>
/// Monitors the readiness of the connected devices.
/// The activity indicator is shown while any connected device is not yet ready.
/// </summary>
public class ZxDeviceReady : MonoBehaviour
{
    public GameObject m_ActivityIndicator;

    public void UpdateState()
    {
        bool state = false;
        // check all current devices as ready
        foreach (GalmeraDevice dev in DeviceManager.Instance.CurrentDeviceList)
        {
            state = state || !dev.IsReady;
        }

        if (m_ActivityIndicator != null)
        {
            m_ActivityIndicator.SetActive(state);
        }
    }

    // device update has been called
    void OnDeviceUpdated(GalmeraDevice device, string property, long value)
    {
        GlobalUtils.DLog("ZxDeviceReady::OnDeviceUpdated " + device.Name + " property=" + property);
        UpdateState();
    }

    // device added or removed
    void OnDeviceAddedRemoved(GalmeraDevice device)
    {
        GlobalUtils.DLog("ZxDeviceReady::OnDeviceAddedRemoved " + device.Name);
        UpdateState();
    }

    void OnEnable()
    {
        if (DeviceManager.Instance)
        {
            DeviceManager.Instance.onInitialized += UpdateState;
            DeviceManager.Instance.onReady += UpdateState;
            DeviceManager.Instance.onDeviceAdded += OnDeviceAddedRemoved;
            DeviceManager.Instance.onDeviceRemoved += OnDeviceAddedRemoved;
            DeviceManager.Instance.onDevicePropertyChanged += OnDeviceUpdated;
        }
    }

    void OnDisable()
    {
        if (DeviceManager.Instance)
        {
            DeviceManager.Instance.onInitialized -= UpdateState;
            DeviceManager.Instance.onReady -= UpdateState;
            DeviceManager.Instance.onDeviceAdded -= OnDeviceAddedRemoved;
            DeviceManager.Instance.onDeviceRemoved -= OnDeviceAddedRemoved;
            DeviceManager.Instance.onDevicePropertyChanged -= OnDeviceUpdated;
        }
    }
}
