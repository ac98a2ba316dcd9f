using Peldevio.Collection;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Peldevio {

	/// <summary>
	/// Holds serialized tab entries, each pairing a button with its view and a UnityEvent.
	/// itemsCount reports how many there are.
	/// </summary>
	public class TabBar : View {
		public List<TabItem> tabItems;

		public int itemsCount {
			get {
				return tabItems.Count;
			}
		}
	}

	[System.Serializable]
	public class TabItem {
		public NaviButton tabButton;
		public GameObject itemView;
		public UnityEvent itemViewWillAppear;
	}
}
