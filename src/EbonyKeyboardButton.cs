/*
 * Ebony key button that adds a press look on top of the base shading: while held, the shine and
 * tip rects take set heights, and release restores them.
 */
using UnityEngine;

public class EbonyKeyboardButton : KeyboardButton
{
	[SerializeField]
	private RectTransform shine;
	
	[SerializeField]
	private RectTransform tip;
	
	protected override void OnKeyPressed()
	{
		base.OnKeyPressed();
		
		// Only the vertical size changes, and each width is read back so widths set in the layout
		// stay as they are.
		shine.sizeDelta = new Vector2(shine.sizeDelta.x, -60.0f);
		tip.sizeDelta = new Vector2(tip.sizeDelta.x, 35.0f);
	}
	
	protected override void OnKeyReleased()
	{
		base.OnKeyReleased();
		
		shine.sizeDelta = new Vector2(shine.sizeDelta.x, 00.0f);
		tip.sizeDelta = new Vector2(tip.sizeDelta.x, 55.0f);
	}
}
