/*
 * Flips go between active and inactive on each call, doing nothing when go is unset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleActiveOnClick : MonoBehaviour {
	
	public GameObject go;

	void OnClick () {
		if (go != null)
			go.SetActive (!go.activeSelf);
	}
	
	public void ToggleActive ()
	{
		if (go != null)
			go.SetActive (!go.activeSelf);
	}
		
}
