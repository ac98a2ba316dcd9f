/*
 * Handles the end of editing in a search InputField on the same object. Start looks up that field
 * and the scene's SongListController, and if either is missing, OnEndEditing only logs. Blank
 * input just closes the field; other input is handed to the controller, and then the menu switches
 * to m_screenToSwitchTo.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchTVOS : MonoBehaviour {
	public string m_screenToSwitchTo;

	private InputField _inputField;
	private SongListController _controller;

	private bool _available;

	// Use this for initialization
	void Start () {
		_inputField = GetComponent<InputField> ();
		_controller = FindObjectOfType<SongListController> ();
		_available = (_inputField != null && _controller != null);

	}

	public void OnEndEditing(string input)
	{
		print ("Current input:\"" + input + "\". Is available: " + _available);
		if (!_available) {
			return;
		}

		if (input.Trim() == string.Empty) {
			print ("Deactivating input field");
			_inputField.DeactivateInputField ();
		} else {
			print ("Sending stuff input field");
			_controller.SetSearchTermFromInputField (_inputField);
			_inputField.DeactivateInputField ();
			MenuManager.SChangeState (m_screenToSwitchTo);
		}
	}
}
