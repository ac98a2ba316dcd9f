/*
 * A tappable matrix cell that holds a "row,column" identifier and shows either its text or a lock
 * image. SetIdentifier wires the attached Button to RunMethod. For an unlocked cell, RunMethod
 * splits the identifier and passes both parts to the stored callback; a locked cell shows a
 * dismissable overlay instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatrixCellInfo : MonoBehaviour
{
	public string m_cellIdentifier;
	public Text m_cellText;
	public Image m_lockImageRef;
	
	private Button _button;
	private System.Action<string, string> _eventCaller;

	bool pressed = false;
	bool locked = false;
	
	public bool Locked {
		get {
			return this.locked;
		}
	}

	/// <summary>
	/// Each call adds another onClick listener, so call this once per cell.
	/// </summary>
	public void SetIdentifier(string idCode, System.Action<string, string> buttonPress) 
	{
		m_cellIdentifier = idCode;
		_eventCaller = buttonPress;
		
		_button = gameObject.GetComponent<Button>();
		_button.onClick.AddListener(RunMethod);

	}

	/// <summary>
	/// Exactly one of the text and the lock image is active at a time.
	/// </summary>
	public void LockState(bool newLockState) {
		locked = newLockState;
		m_cellText.gameObject.SetActive (!locked);
		m_lockImageRef.gameObject.SetActive (locked);
	}

	public void SetValue(string newValue) 
	{
		m_cellText.text = newValue;
	}

	public void SetColors(Color backgroundColor, Color imageColor)
	{
		gameObject.GetComponent<Image>().color = backgroundColor;
		m_cellText.color = imageColor;
	}

	public void RunMethod()
	{
		if (locked) {
			OverlayController.Instance.ShowOverlay (
				OverlayType.Standard,
				"learning_path_requirement_popup",
				string.Empty,
				"Progress further in the Learning Path to unlock this exercise.", 
				string.Empty,
				"OK",
				string.Empty,
				false,
				null,
				null,
				null,
				() => OverlayController.Instance.Dismiss(),
				null,
				null,
				null,
				null
			);
		} else {
			this.pressed = true;
			// For example "3,1" gives ("3", "1"); an identifier without exactly one comma invokes
			// nothing.
			var identifier = this.m_cellIdentifier.Split (',');
			if (identifier.Length == 2) {
				this._eventCaller.Invoke(identifier[0], identifier[1]);
			}
		}
	}
}
