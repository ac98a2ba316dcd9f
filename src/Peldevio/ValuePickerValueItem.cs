/*
 * Label item with an enabled flag; OnStateChanged fires only when Enabled actually changes.
 */
using System;

namespace Peldevio
{
	public class ValuePickerValueItem
	{
		public Action<ValuePickerValueItem> OnStateChanged { get; set; }

		public string Label { get; set; }

		private bool enabled = true;
		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled != value)
				{
					enabled = value;
					OnStateChanged?.Invoke (this);
				}
			}
		}
	}
}
