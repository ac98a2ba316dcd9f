/*
 * Scroll-list row that shows a value's label and colours it by state: unselected rows use the
 * normal colour, and selected rows use the selected colour when enabled and the disabled colour
 * otherwise. Clicking reports the row to the list's selection callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Peldevio
{
	public class ValuePickerScrollListItem : UniformScrollListItem
	{
		[SerializeField] private Text labelText;
		[SerializeField] private Color normalColor;
		[SerializeField] private Color selectedColor;
		[SerializeField] private Color disabledColor;

		private bool isSelected = false;
		private bool isEnabled = true;

		public void RenderItem (ValuePickerValueItem item)
		{
			labelText.text = item.Label;
			isEnabled = item.Enabled;
			UpdateAppearance();
		}

		public void OnClick ()
		{
			if (OnUniformScrollListItemSelected != null)
				OnUniformScrollListItemSelected (this);
		}

		protected override void OnSelectionStateChanged (bool selected)
		{
			isSelected = selected;
			UpdateAppearance();
		}

		private void UpdateAppearance ()
		{
			labelText.color = isSelected ? (isEnabled ? selectedColor : disabledColor) : normalColor;
		}
	}
}
