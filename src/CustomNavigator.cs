/*
 * Rebuilds the explicit navigation links of the sibling Selectable each time it is selected, and
 * optionally every frame while it stays selected. For each direction turned on in the vertical and
 * horizontal search settings, it asks Unity's FindSelectable for the nearest neighbour that way.
 * It can then drop any neighbour that lacks a component whose type name is in m_disallowDifferent,
 * and it writes the result back to the Selectable. Start must run first, because OnSelect does
 * nothing until Start has cached the Selectable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Selectable))]
public class CustomNavigator : MonoBehaviour,ISelectHandler {
	
	public bool m_updateContinuously = false;
	[Tooltip("Name of the script to look for")]
	public string m_disallowDifferent;
	public enum VerticalSearch{none,up,down,both}
	public VerticalSearch m_verticalAutoSearch;
	public bool m_disallowDifferentTypeVertical = false;

	public enum HorizontalSearch {none, left, right, both}
	public HorizontalSearch m_horizontalAutoSearch;
	public bool m_disallowDifferentTypeHorizontal = false;

	private Selectable _selectableObject;
	/// <summary>
	/// Working copy of the Selectable's Navigation struct; edits to it take effect only when it is
	/// assigned back to the Selectable in WhenSelected.
	/// </summary>
	private Navigation m_navigationElement;

	void Start () {
		_selectableObject = GetComponent<Selectable>();
		m_navigationElement = new Navigation();
		m_navigationElement = _selectableObject.navigation;
		// Explicit mode is set on the copy only, so it reaches the Selectable on the first
		// selection; a direction whose search is none keeps the link it had at Start.
		m_navigationElement.mode = Navigation.Mode.Explicit;
	}

	void CheckDisabledNavigation(){
		if (m_disallowDifferentTypeVertical) {
			m_navigationElement.selectOnUp = IsDisabled (m_navigationElement.selectOnUp);
			m_navigationElement.selectOnDown = IsDisabled (m_navigationElement.selectOnDown);
		}
		if (m_disallowDifferentTypeHorizontal) {
			m_navigationElement.selectOnLeft = IsDisabled (m_navigationElement.selectOnLeft);
			m_navigationElement.selectOnRight = IsDisabled (m_navigationElement.selectOnRight);
		}
	}

	Selectable IsDisabled(Selectable _target){
		// Keeps the neighbour only if it carries a component whose type name matches
		// m_disallowDifferent; otherwise the link is cleared.
		if (_target != null && _target.GetComponent (m_disallowDifferent)) {
			return _target;
		} else {
			return null;
		}
	}

	void WhenSelected(){
		switch (m_verticalAutoSearch) {
			case VerticalSearch.none:
				break;
			case VerticalSearch.up:
				m_navigationElement.selectOnUp = _selectableObject.FindSelectable (Vector3.up);
				break;
			case VerticalSearch.down:
				m_navigationElement.selectOnDown = _selectableObject.FindSelectable (Vector3.down);
				break;
			case VerticalSearch.both:
				m_navigationElement.selectOnUp = _selectableObject.FindSelectable (Vector3.up);
				m_navigationElement.selectOnDown = _selectableObject.FindSelectable (Vector3.down);
				break;
			default:
				break;
		}

		switch (m_horizontalAutoSearch) {
			case HorizontalSearch.none:
				break;
			case HorizontalSearch.left:
				m_navigationElement.selectOnLeft = _selectableObject.FindSelectable (Vector3.left);
				break;
			case HorizontalSearch.right:
				m_navigationElement.selectOnRight = _selectableObject.FindSelectable (Vector3.right);
				break;
			case HorizontalSearch.both:
				m_navigationElement.selectOnLeft = _selectableObject.FindSelectable (Vector3.left);
				m_navigationElement.selectOnRight = _selectableObject.FindSelectable (Vector3.right);
				break;
			default:
				break;
		}

		CheckDisabledNavigation ();

		// Navigation is a struct, so this assignment is what applies every change above.
		_selectableObject.navigation = m_navigationElement;
	}

	public void OnSelect(BaseEventData eventData) {
		if (_selectableObject == null) {
			return;
		}

		WhenSelected ();
		_selectableObject.OnSelect (eventData); // ensure default behaviour is preserved.
	}


	void Update () {
		if(m_updateContinuously){
			if(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == this.gameObject) {
				WhenSelected();	
			}
		}
	}
}
