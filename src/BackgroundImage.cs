/*
 * Scales the background to 0.75 for aspect ratios over 1.9, such as 2436 by 1125 (2.17), and
 * otherwise to 0.62.
 */
using UnityEngine;

public class BackgroundImage : MonoBehaviour
{
	public void RefreshImageForResolution(Resolution res)
	{
        //need to scale differently for ipad
		if((float)res.width / res.height > 1.9f)
		{
			gameObject.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
		}
		else
		{
			gameObject.transform.localScale = new Vector3(0.62f, 0.62f, 1f);
		}
	}

}
