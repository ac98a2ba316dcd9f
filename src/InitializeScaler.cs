/*
 * Sets the canvas scaler's reference resolution in Awake: 1200x675 when the screen ratio is within
 * 0.1 of 4:3, as 1024x768 (1.333) is, and otherwise 960x540, as for 16:9 (1.778). If no scaler is
 * assigned, it is taken from "UI Canvas".
 */
using UnityEngine;
using UnityEngine.UI;

public class InitializeScaler : MonoBehaviour
{
	public CanvasScaler scaler = null;

	// Use this for initialization
	void Awake ()
	{
		if (scaler == null)
		{
			scaler = GameObject.Find("UI Canvas").GetComponent<CanvasScaler>();
		}

		if (Mathf.Abs((float)Screen.width / Screen.height - 1.3333334f) < 0.1f)
		{
			scaler.referenceResolution = new Vector2(1200, 675);
		}
		else
		{
			scaler.referenceResolution = new Vector2(960, 540);
		}
	}
}
