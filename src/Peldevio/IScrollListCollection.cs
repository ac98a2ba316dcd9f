using System;

namespace Peldevio {

	public interface IScrollListCollection {

		Action<IScrollListCollection> OnCollectionChanged { get; set; }

		int Count { get; }

		int TypeForPosition(int position);

		float HeightForPosition(int position);

		IScrollListItem ItemForPosition(int position);

		void RenderItem(IScrollListItem item, int position);

		void ReleaseItem(IScrollListItem item);
	}

}
