using System;
using UnityEngine;

namespace Peldevio {

	public interface IScrollListItem {

		Action<IScrollListItem> OnSelection { get; set; }

		int Type { get; set; }

		int Position { get; set; }

		float Height { get; set; }

		bool Selected { get; set; }

		RectTransform Transform { get; }
	}

}
