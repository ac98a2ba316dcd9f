/*
 * Sets the status icon's value to 1 when connected and 0 otherwise, and skips an unassigned icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionManager : MonoBehaviour
{
	[SerializeField]
	private MultiSprite statusIcon;

	public void SetConnected(bool isConnected)
	{
		if (statusIcon != null)
		{
			statusIcon.Value = isConnected ? 1 : 0;
		}
	}
}
