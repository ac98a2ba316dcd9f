/*
 * Tracks UI selection and restores it when the EventSystem selection is lost. Each frame Update
 * records the current object in a history ordered by recency, newest last, along with its
 * position. When nothing is selected, it first raycasts at that last position for a Selectable,
 * then falls back to the newest still-active object in history. If neither finds anything, it
 * raises OnFocusLoss. Selection changes raise OnUserFocusChanged unless SetChanging marked them as
 * programmatic. The static _instance is assigned in Start, so RayCast and SetChanging need Start
 * to have run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FocusLossManager : MonoBehaviour
{
    public delegate void OnFocusChangedAction();
    public static event OnFocusChangedAction OnFocusChanged;

    public delegate void OnUserFocusChangedAction(string changeType);
    public static event OnUserFocusChangedAction OnUserFocusChanged;

    public static event OnFocusChangedAction OnFocusLoss;

    public GameObject _lastSelected;
    private GameObject[] _selectionHistory_;
    private List<GameObject> _selectionHistory;
    private Vector2 _lastPos;
    public Canvas referenceCanvas;
    public static FocusLossManager _instance;
    public GraphicRaycaster m_canvasGraphicRaycaster;

    int _currentIndex = -1;
    /// <summary>
    /// Starts true, so the first detected change after startup counts as programmatic and raises no
    /// user event; each handled change clears it.
    /// </summary>
    private bool _changingSelection = true;

	void Start () {
        _selectionHistory = new List<GameObject>();
        PushToHistory(EventSystem.current.currentSelectedGameObject);
        _instance = this;
    }

    void PushToHistory(GameObject obj)
    {
        if(obj != null)
        {
            // Re-selecting a known object moves it to the end, so each object appears once and the
            // order reflects recency.
            if (!_selectionHistory.Contains(obj))
            {
                _selectionHistory.Add(obj);
            }
            else
            {
                _selectionHistory.RemoveAt(_selectionHistory.IndexOf(obj));
                _selectionHistory.Add(obj);
            }
            _lastSelected = obj;
            RectTransform trans = obj.GetComponent<RectTransform>();
            if(trans != null)
            {
                _lastPos = trans.position;
            }
            else
            {
                _lastPos = obj.transform.position;
            }
        }
    }

    GameObject GetLastActive()
    {
        GameObject foundObj = null;
        for(int i = 0; i < _selectionHistory.Count; i++)
        {
            // Walks from the newest entry back; destroyed objects compare equal to null and are
            // skipped.
            int index = _selectionHistory.Count - i - 1;
            foundObj = _selectionHistory[index];
            if(foundObj != null && foundObj.activeInHierarchy)
            {
                return foundObj;
            }
        }
        return null;
    }

	void Update () {
        GameObject current = EventSystem.current.currentSelectedGameObject;
        if (current == null)
        {
            PickLast();
            if(current == null)
            {
                current = GetLastActive();
                if (current == null && OnFocusLoss != null)
                {
                    OnFocusLoss();
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(current);
                }

                _changingSelection = false;
                return;
            }
        }

        // _lastSelected still holds the previous frame's object here, because PushToHistory below
        // is what updates it.
        if (current != null && _lastSelected != null && !current.Equals(_lastSelected))
        {
            PushToHistory(current);
            if (!_changingSelection)
            {
                if (OnUserFocusChanged != null)
                    OnUserFocusChanged("UserFocusChange");
            }
            else
                _changingSelection = false;
        }

        // Keeps the history to about a thousand entries by dropping the oldest one.
        if(_selectionHistory.Count > 999)
        {
            Debug.Log("Too long list, shortening. " + _selectionHistory.Count);
            _selectionHistory.RemoveAt(0);
        }

        PushToHistory(current);
    }
    public List<RaycastResult> RayCast() {
		List<RaycastResult> _tempRaycastResult = new List<RaycastResult>();

		PointerEventData pointerData = new PointerEventData(EventSystem.current);
		pointerData.position = _instance._lastPos;

		m_canvasGraphicRaycaster.Raycast(pointerData, _tempRaycastResult);

		return _tempRaycastResult;
	}

    public void PickLast()
    {
        List<RaycastResult> raycastResults = RayCast();

        // Selects the first active Selectable among the hits, in the raycaster's result order, and
        // stops.
        for(int i = 0; i < raycastResults.Count; i++)
        {
            Selectable s = raycastResults[i].gameObject.GetComponent<Selectable>();
            if(s != null && s.gameObject.activeInHierarchy)
            {
                s.Select();
                PushToHistory(s.gameObject);
                EventSystem.current.SetSelectedGameObject(s.gameObject);
                _lastSelected = s.gameObject;
                break;
            }
        }
    }

    public static void SetChanging()
    {
        _instance._changingSelection = true;
    }
}
