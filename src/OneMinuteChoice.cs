/*
 * Raises onChoiceSelected with this choice's stored value when clicked.
 */
using UnityEngine;
using System;

public class OneMinuteChoice : MonoBehaviour {

	public int value;

	public event Action<int> onChoiceSelected;

	public void ClickedOnChoice() {
		onChoiceSelected(value);
	}
}
