/*
 * Pressing Space stores the serialized HCMelnovelJSON string under the PlayerPrefs key "Scheme".
 */
using UnityEngine;

public class HardCodedMelnovelList : MonoBehaviour {
	[SerializeField] private string HCMelnovelJSON;
	
	// Update is called once per frame
	void Update ()
	{
		if(Input.GetKeyDown(KeyCode.Space))
		{
			PlayerPrefs.SetString("Scheme", HCMelnovelJSON);
			Debug.Log("!!!Added hardcoded Melnovel to PlayerPrefs!!! : \n" + HCMelnovelJSON);
		}
	}
}
