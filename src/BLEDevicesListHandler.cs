/*
 * Keeps a scrolling list of Bluetooth LE devices fed from two sources: the device manager's
 * current device list and the native binding's scan callbacks. Entries from both sources are
 * matched by address, so the same device is not listed twice. Enabling the component subscribes to
 * both sources and starts a scan, and disabling undoes both. Choosing a row first disconnects the
 * row that matches the current device, then connects the chosen one; choosing the current row only
 * disconnects it. Every change to the entries ends in UpdateScrollList, which rebuilds the rows
 * and reselects the current device's row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BLEDevicesListHandler : ListCollection
{
	public GameObject noDevicesWarning;

	/// <summary>
	/// The address is the key for every lookup and duplicate check; the name is only used for the
	/// row title and the logs.
	/// </summary>
	private struct ListEntry
	{
		public string name;
		public string address;

		public ListEntry(string name, string address)
		{
			this.name = name;
			this.address = address;
		}
	};

	private List<ListEntry> devices = new List<ListEntry>();

	void Awake()
	{
		// The connected device is disconnected and dropped from the list before the chosen one is
		// connected, and index is corrected for that removal.
		this.OnElementSelectedWithIndex += (int index) =>
		{
			ListEntry entry = devices[index];

			if (DeviceManager.Instance.CurrentDevice != null)
			{
				for (int i = 0; i < devices.Count;++i)
				{
					if (DeviceManager.Instance.CurrentDevice.BLEAddress == devices[i].address)
					{
						OnBLEDeviceDeselectItem(i);
						if (i == index) return;
						// Removal shifts later rows up by one. For example, with the current
						// device at 1 and row 3 chosen, the chosen entry moves to 2.
						if (i < index) --index;
						break;
					}
				}
			}

			OnBLEDeviceSelectItem(index);

		};
	}

	void OnEnable()
	{
		DeviceManager.Instance.onDeviceAdded += OnDeviceAdded;
		DeviceManager.Instance.onDeviceRemoved += OnDeviceRemoved;
		SolnetorBinding.deviceBLEFound += OnBLEDeviceFound;
		SolnetorBinding.deviceBLERemoved += OnBLEDeviceRemoved;

		// StartScan rebuilds the entries from the device manager before scanning, so scan results
		// from an earlier session are dropped.
		StartScan();
	}

	void OnDisable()
	{
		// Unity's object truthiness skips a destroyed manager; the static binding events are
		// always unsubscribed.
		if (DeviceManager.Instance)
		{
			DeviceManager.Instance.onDeviceAdded -= OnDeviceAdded;
			DeviceManager.Instance.onDeviceRemoved -= OnDeviceRemoved;
		}

		SolnetorBinding.deviceBLEFound -= OnBLEDeviceFound;
		SolnetorBinding.deviceBLERemoved -= OnBLEDeviceRemoved;

		StopScan();
	}

	public void Clear()
	{
		devices.Clear();		
		UpdateScrollList();
	}

	public void InitList()
	{
		// Only BLE devices the manager already holds are used to reseed the list.
		devices.Clear();

		foreach (GalmeraDevice device in DeviceManager.Instance.CurrentDeviceList)
		{
			if (device.isBLE)
			{
				devices.Add(new ListEntry(device.Name, device.BLEAddress));
			}
		}

		UpdateScrollList();
	}

	public void StartScan()
	{
		InitList();
		SolnetorBinding.ScanBLE(true);
	}


	public void StopScan()
	{
		SolnetorBinding.ScanBLE(false);
	}

	// Handle someone selecting a new bt device
	private void OnBLEDeviceSelectItem(int index)
	{
		ListEntry entry = devices[index];
		GlobalUtils.DLog("BLEDevicesListHandler::OnBLEDeviceSelectItem " + entry.name + " " + ToString() + "\n");

		// Scanning is stopped before connecting, and this path does not restart it.
		SolnetorBinding.ScanBLE(false);
		SolnetorBinding.ConnectBLEDevice(entry.address);
	}

	private void OnBLEDeviceDeselectItem(int index)
	{
		ListEntry entry = devices[index];

		GlobalUtils.DLog("BLEDevicesListHandler::OnBLEDeviceDeselectItem " + entry.name + " " + ToString() +"\n");

		SolnetorBinding.ScanBLE(false);
		SolnetorBinding.DisconnectBLEDevice(entry.address);

		devices.Remove(entry);
		UpdateScrollList();

		// Scanning restarts after two seconds through Invoke by method name, so StartScan must
		// keep that exact name. The restart also rebuilds the list through InitList.
		Invoke("StartScan", 2.0f);
	}

	private void OnBLEDeviceFound(string name, string address)
	{
		GlobalUtils.DLog("BLEDevicesListHandler::OnBLEDeviceFound " + name + " " + ToString() + "\n");

		bool found = false;
		foreach (ListEntry entry in devices)
		{
			if (address == entry.address)
			{
				found = true;
				break;
			}
		}

		// A device reported again keeps its first name, and no redraw happens.
		if (!found)
		{
			devices.Add(new ListEntry(name, address));
			UpdateScrollList();
		}
	}

	private void OnBLEDeviceRemoved(string name, string address)
	{
		GlobalUtils.DLog("BLEDevicesListHandler::OnBLEDeviceRemoved " + name + " " + ToString() + "\n");

		foreach (ListEntry entry in devices)
		{
			if (address == entry.address)
			{
				// Removing inside the foreach works only because the loop breaks right after;
				// continuing would throw on the changed list.
				devices.Remove(entry);
				break;
			}
		}

		// The list is redrawn even when no entry matched.
		UpdateScrollList();
	}

	private void OnDeviceAdded(GalmeraDevice device)
	{
		GlobalUtils.DLog("BLEDevicesListHandler::OnDeviceAdded " + device.Name + " " + ToString() + "\n");

		// Non-BLE devices are ignored here, as they are in InitList.
		if (device.isBLE)
		{
			bool found = false;
			foreach (ListEntry entry in devices)
			{
				if (device.BLEAddress == entry.address)
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
				devices.Add(new ListEntry(device.Name, device.BLEAddress));
				UpdateScrollList();
			}
		}
	}

	private void OnDeviceRemoved(GalmeraDevice device)
	{
		GlobalUtils.DLog("BLEDevicesListHandler::OnDeviceRemoved " + device.Name + " " + ToString() + "\n");

		foreach (ListEntry entry in devices)
		{
			if (device.BLEAddress == entry.address)
			{
				devices.Remove(entry);
				break;
			}
		}

		UpdateScrollList();
	}

	protected override void SetupElement(ListElement element, int position)
	{
		// position indexes straight into devices, and the description is always cleared.
		ListEntry entry = devices[position];

		element.title.text = entry.name;
		element.description.text = string.Empty;
		element.IsInteractable = true;
	}

	public override int GetNumberOfAllItems()
	{
		return devices.Count;
	}

	/// <summary>
	/// Builds the text appended to the debug logs: the entry names, then the names of all devices
	/// the manager holds.
	/// </summary>
	public override string ToString()
	{
		string output = "Entries: ";

		foreach (ListEntry entry in devices)
		{
			output = output + entry.name + " ";
		}

		output += " Devices: ";
		foreach (GalmeraDevice device in DeviceManager.Instance.CurrentDeviceList)
		{
			output = output + device.Name + " ";
		}

		return output;
	}

	private void UpdateScrollList()
	{
		GlobalUtils.DLog("BLEDevicesListHandler::UpdateScrollList " + ToString() + "\n");

		noDevicesWarning.SetActive(devices.Count == 0);
		// The list is rebuilt from row zero, then the current device is selected. IndexOfDevice
		// yields -1 when there is no current device or it isn't listed.
		scrollList.RebuildListFromPosition(0);
		scrollList.SelectedPosition = IndexOfDevice(DeviceManager.Instance.CurrentDevice);
	}

	private int IndexOfDevice(GalmeraDevice device)
	{
		if (device != null)
		{
			for (int i = 0; i < devices.Count; ++i)
			{
				if (device.BLEAddress == devices[i].address)
				{
					return i;
				}
			}
		}

		return -1;
	}
}
