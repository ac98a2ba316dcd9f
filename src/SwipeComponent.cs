/*
 * Lets a list row be swiped right to reveal an add button, while vertical drags stay with the
 * shared scroll list. Each frame, Update claims the press for the row under the pointer and fixes
 * the gesture's direction once per press. It then slides the row by up to _maxOffset, or eases it
 * back. Selection and direction are static, so only one row moves at a time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SwipeComponent : MonoBehaviour {
	public static ScrollRect m_rect;
	public RectTransform m_addButtonRect;
	private RectTransform _parentRect;

	[SerializeField]
	private float               _maxOffset = 100f;

	/// <summary>
	/// Setting the offset also shows the add button whenever it is non-zero and hides it at zero.
	/// </summary>
	private float xOffset {
		get { return _xOffset; }
		set {
			_xOffset = value;
			m_addButtonRect.gameObject.SetActive(_xOffset != 0);
		}
	}
	private static GameObject 	_selectedObject; 
	private static bool 		_selectionSet;
	private float               _xOffset;
	private Vector3 			_lastPosition;
	private Vector2 			_transformStartPos;
	private Vector2             _swipeScrollDifference;
	private float               _distanceMoved;
	/// <summary>
	/// The current press's direction, shared by all rows: 0 is undecided, -1 is vertical scroll and
	/// 1 is horizontal swipe.
	/// </summary>
	private static int              _forceScrolling;

	private Song _song;

	private static OnlineSongCatalog _catalogRef;

	private ListElement _listElement;

	private void Start () {
		_selectionSet = false;
		_selectedObject = null;
		xOffset = 0f;
		_distanceMoved = 0f;
		_transformStartPos = Vector2.zero;
		_swipeScrollDifference = Vector2.zero;

		_lastPosition = Vector2.zero;

		_listElement = GetComponent<ListElement>();
		_parentRect = gameObject.GetComponent<RectTransform>();
		if (_catalogRef == null)
			_catalogRef = FindObjectOfType<OnlineSongCatalog>();

		if (m_rect == null)
			m_rect = FindObjectOfType<DynamicScrollList>();
	}

	Vector3 pointerPosition () {
		Vector3 pointerPosition = _lastPosition;
		if (SystemInfo.deviceType == DeviceType.Handheld && Input.touchCount > 0)
			pointerPosition = Input.GetTouch(0).position;

		else if (SystemInfo.deviceType == DeviceType.Desktop)
			pointerPosition = Input.mousePosition;

		return pointerPosition;
	}

	bool isCursorInObject () {
		Vector3[] corners = new Vector3[4];
		GetComponent<RectTransform>().GetWorldCorners(corners);
		Vector2 bottomLeft = corners[0];
		Vector2 upperRight = corners[2];

		Vector3 pointerPosition = this.pointerPosition();

		if (Input.touchCount > 0 || Input.GetMouseButton(0)){
			if (pointerPosition.x > bottomLeft.x && pointerPosition.x < upperRight.x && pointerPosition.y > bottomLeft.y && pointerPosition.y < upperRight.y) {
				return(true);
			}
		}

		// Runs once nothing is pressed; it clears the shared selection and direction and gives
		// vertical scrolling back to the list.
		if(_selectionSet && Input.touchCount <= 0 && !Input.GetMouseButton(0))
		{
			_selectionSet = false;
			_forceScrolling = 0;
			_distanceMoved = 0;
            m_rect.vertical = true;
            _swipeScrollDifference = Vector2.zero;
			return false;
		}
		return false;

	}

	private void Update () {
		if(!_listElement.IsAddable)
			return;

		_transformStartPos.y = transform.localPosition.y;
		if(transform.localPosition.x == _transformStartPos.x)
			xOffset = 0;

		if (!_selectionSet) {
			if(Input.touches.Length > 0 || Input.GetMouseButton(0)){
				if (isCursorInObject ()){
					_selectedObject = gameObject;
					_selectionSet = true;
					_lastPosition = pointerPosition();
					_distanceMoved = 0f;
					_swipeScrollDifference = Vector2.zero;

					if(_transformStartPos.Equals(Vector2.zero))
						_transformStartPos = transform.localPosition;
				}
			}

		} else if (_selectionSet && _selectedObject == gameObject) {
			_swipeScrollDifference += (Vector2)(pointerPosition() - _lastPosition);
			_distanceMoved = _swipeScrollDifference.magnitude;
			 // The direction locks once the drag exceeds 1% of screen width. On a 1080-pixel
			 // screen, a move of (3, 12) has a length of about 12.4, which is over 10.8, and with
			 // |y| > |x| it becomes a vertical scroll.
			 if(_forceScrolling.Equals(0) && _distanceMoved > Screen.width * 0.01f)
				_forceScrolling = Mathf.Abs(_swipeScrollDifference.y) > Mathf.Abs(_swipeScrollDifference.x) ? -1 : 1;

			if(_forceScrolling > 0){
				// A horizontal swipe freezes vertical scrolling and adds only the x delta, clamped
				// to 0.._maxOffset.
				m_rect.vertical = false;
				xOffset += (pointerPosition() - _lastPosition).x;
				xOffset = Mathf.Clamp(xOffset, 0f, _maxOffset);
				transform.localPosition = _transformStartPos + Vector2.right * xOffset;

			} 
			_lastPosition = pointerPosition ();    
		} 
		// Retracts at 1000 units per second when the row is fully open during a vertical drag,
		// when it is partly open and not being swiped, or when the selection is another row. A row
		// released at exactly _maxOffset stays open.
		if ((xOffset.Equals(_maxOffset) && _forceScrolling < 0) || 
			(xOffset < _maxOffset && _forceScrolling <= 0) ||
			(_selectedObject != gameObject && xOffset > 0))
		{
			xOffset -= 1000f * Time.deltaTime;
			xOffset = Mathf.Clamp(xOffset, 0f, _maxOffset);
			transform.localPosition = _transformStartPos + Vector2.right * xOffset;
		}

		if(m_addButtonRect.gameObject.activeInHierarchy)
		{
			m_addButtonRect.localPosition = new Vector3(-_parentRect.sizeDelta.x * 0.5f,0, 0);
				// Pivot (1, 0.5) puts the button's right edge at that point, so a width of xOffset
				// makes it grow leftward as the row slides right.
				m_addButtonRect.pivot = (Vector2.one + Vector2.down * 0.5f);
				float height = m_addButtonRect.sizeDelta.y;
				m_addButtonRect.sizeDelta = new Vector2(xOffset, height);
		}
		isCursorInObject ();
	} 
}
