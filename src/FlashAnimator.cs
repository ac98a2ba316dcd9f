/*
 * Flash makes the CanvasGroup opaque and restarts the timer, and Update then fades alpha linearly
 * to zero over fadeoutDuration seconds. Awake starts with the timer already expired, so nothing
 * fades at load.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class FlashAnimator : MonoBehaviour
{
	private CanvasGroup cGroup;

	public float fadeoutDuration = 0.25f;

	private float elapsed;

	private void Awake()
	{
		this.elapsed = this.fadeoutDuration;
		this.cGroup = base.GetComponent<CanvasGroup>();
	}

	public void Flash()
	{
		this.elapsed = 0f;
		this.cGroup.alpha = 1f;
	}

	private void Update()
	{
		if (this.elapsed < this.fadeoutDuration)
		{
			this.cGroup.alpha = 1f - this.elapsed / this.fadeoutDuration;
			this.elapsed += Time.deltaTime;
		}
		else if (this.cGroup.alpha > 0f)
		{
			this.cGroup.alpha = 0f;
		}
	}
}
