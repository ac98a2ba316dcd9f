/*
 * Keeps this object's Graphic enabled only while the target GameObject is active in the hierarchy,
 * checking at Start and on each enable. With no target set, the object destroys itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameObjectDependency : MonoBehaviour
{
	[Tooltip("Game object to look for.")]
	public GameObject m_targetGameObject;

	private Graphic m_hidableElement;

	private void Start()
	{
		if (this.m_targetGameObject == null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		if (!this.m_targetGameObject.activeInHierarchy)
		{
			this.UpdateVisibility();
		}
	}

	private void UpdateVisibility()
	{
		this.m_hidableElement = base.GetComponent<Graphic>();
		if (this.m_hidableElement != null)
		{
			this.m_hidableElement.enabled = this.m_targetGameObject.activeInHierarchy;
		}
	}

	private void OnEnable()
	{
		if (this.m_targetGameObject != null)
		{
			this.UpdateVisibility();
		}
	}
}
