/*
 * Shows this object at start only when app settings enable guitar codes.
 */
using UnityEngine;

public class GuitarCodeButton : MonoBehaviour
{
	private void Start()
	{
		if (AppSettings.Instance().hasGuitarCodes)
		{
			base.gameObject.SetActive(true);
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}
}
