/*
 * Shows three letter labels (previous, current and next initial) beside a scrolling list and keeps
 * them in step with it. Initials come from the list's collection as a sorted map from character to
 * the first item index starting with it. While touches are off, a repeating CheckPosition poll
 * reads the scroll position and picks the matching initial. While touches are on, swipes drive it
 * instead: up and down step the initial and scroll the list after a delay, and right moves
 * selection to the center button's right neighbour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class QuickSearchList : MonoBehaviour
{
	public GameObject m_UpButton;
	public GameObject m_CenterButton;
	public GameObject m_DownButton;
	public GameObject m_upArrow;
	public GameObject m_downArrow;
	
	public DynamicScrollList m_dynamicScrollListReference;
		
	/// <summary>
	/// Position within _initials, not an item index in the scroll list.
	/// </summary>
	int _currentIndex = 0;
	SortedList<char, int> _initials;
	List<Text> _textElements;
	/// <summary>
	/// Set by Initialize and read by the static GetCenterButton.
	/// </summary>
	static QuickSearchList _instance;
	bool _initialized = false;
	bool _touchesEnabled = false;
	bool _resetToCenter = true;
	SwipeDetector _swipeDetector;
	
	
	public void Start () 
	{
		Initialize();
	}

	public void OnEnable()
	{
		Initialize();
		// The poll is only started here when touches are off, so touch mode is kept across disable
		// and enable.
		if (!_touchesEnabled)
			InvokeRepeating("CheckPosition", 0.5f, 0.2f);
	}
	
	public void OnDisable()
	{
		// Labels are blanked so old letters are not shown on re-enable before NudgeList refills
		// them.
		for (int i = 0; this._textElements.Count > 0 && i < this._textElements.Count; i++)
		{
			this._textElements[i].text = string.Empty;
		}
		CancelInvoke("CheckPosition");
	}
	
	public void Initialize()
	{
		if(!_initialized)
		{
			_textElements = new List<Text>	
			{
				m_UpButton.GetComponentInChildren<Text>(),
				m_CenterButton.GetComponentInChildren<Text>(),
				m_DownButton.GetComponentInChildren<Text>()	
			};
			
			_swipeDetector = GetComponent<SwipeDetector>();
			
			_instance = this;
			_initialized = true;
			
			_currentIndex = 0;
		}
		_resetToCenter = false;
		// Runs on every call, not only the first: initials and labels are reloaded 0.1 s later.
		Invoke("NudgeList",0.1f);
	}
	
	public void ListenTouches(bool enabled)
	{
		_touchesEnabled = enabled;
		// Any running poll is stopped first. Calls should alternate true and false so each +=
		// below is matched by a -=.
		CancelInvoke("CheckPosition");
		
		if(enabled)
		{
			_swipeDetector.swipeUpContinuousAction 	+= MoveUp;
			_swipeDetector.swipeDownContinuousAction += MoveDown;
			_swipeDetector.swipeRightAction += MoveRight;
		} else
		{
			_swipeDetector.swipeUpContinuousAction 	-= MoveUp;
			_swipeDetector.swipeDownContinuousAction -= MoveDown;
			_swipeDetector.swipeRightAction -= MoveRight;
			
			InvokeRepeating("CheckPosition", 0.5f, 0.2f);
		}
	}
	
	public void CheckPosition()
	{
		// Without a list or loaded initials, the poll cancels itself and stays off until OnEnable
		// or ListenTouches(false).
		if(m_dynamicScrollListReference != null && _initials != null)
		{	
			float y = m_dynamicScrollListReference.ScrollPosition;
			
			var values = _initials.Values;
			int i = 0;
			// Stops at the first entry whose successor starts beyond the scroll position. With
			// values 0, 12, 30 and y 15 it ends at index 1; with y 40 it runs to the last index,
			// 2.
			for(; i < values.Count-1; i++)
			{
				if(values[i+1] > y)
					break;
			}
			if(i != _currentIndex)
			{
				_currentIndex = i;
				SetLabelsByCurrentIndex();
			}
		} else
			CancelInvoke("CheckPosition");
	}
	
	void SetLabelsByCurrentIndex()
	{
		var keys = this._initials.Keys;
		
		m_UpButton.SetActive(_currentIndex != 0);
		m_upArrow.SetActive(_currentIndex != 0);
		m_DownButton.SetActive(_currentIndex != _initials.Count-1);
		m_downArrow.SetActive(_currentIndex != _initials.Count-1);
		
		// Offsets -1, 0 and 1 fill the up, center and down labels. An out-of-range neighbour keeps
		// its old text, but its button was hidden just above.
		for(int i = -1; i < 2; i++)
		{			
			int sum = i + _currentIndex;
			if(sum >= 0 && sum < _initials.Count)
			{
				char c = keys[sum];
				_textElements[i+1].text = c.ToString(); 
			}
		}
	}
	
	void NudgeList()
	{
		ReloadInitials();
		SetLabelsByCurrentIndex();
	}
	
	public static Selectable GetCenterButton()
	{
		return _instance.m_CenterButton.GetComponent<Selectable>();
	}
		
	public void ReloadInitials()
	{
		this._initials = m_dynamicScrollListReference.listCollection.GetInitials();
	}
	
	public void MoveList(int direction)
	{
		ReloadInitials();
		
		// Stays within the initials: with 5 of them, index 4 plus 1 stays 4.
		_currentIndex = Mathf.Clamp(_currentIndex + direction, 0, _initials.Count-1);
		SetLabelsByCurrentIndex();
		
		// Cancelling before re-invoking restarts the 0.35 s timer, so quick repeated swipes scroll
		// the list once, to the final initial.
		CancelInvoke("ScrollToIndex");
		Invoke("ScrollToIndex", 0.35f);	
	}
	
	void ScrollToIndex()
	{
		m_dynamicScrollListReference.ScrollToInitial(this._initials.Keys[_currentIndex]);
	}
	
	void MoveUp(float value)
	{
		MoveList(-1);
	}
	
	void MoveDown(float value)
	{
		MoveList(1);
	}

	void MoveRight()
	{
		// Uses the center button's explicit right navigation target, if one is set.
		Navigation navigation = m_CenterButton.GetComponent<Selectable>().navigation;
		if (EventSystem.current != null && navigation.selectOnRight != null)
		{
			EventSystem.current.SetSelectedGameObject(navigation.selectOnRight.gameObject);
		}
	}
}
