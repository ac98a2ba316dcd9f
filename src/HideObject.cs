/*
 * Deactivates its GameObject at startup when m_Android is set, and activates it otherwise.
 */
using UnityEngine;

public class HideObject : MonoBehaviour
{
    public bool m_Android = false;
    public bool m_Ios = false;

	void Start() 
	{
		gameObject.SetActive(!m_Android);
	}
}
