namespace Peldevio {

	/// <summary>
	/// A scroll row that adds a callback slot, which UniformScrollListCollection fills with
	/// OnSelectedItem.
	/// </summary>
	public class UniformScrollListItem : BasicScrollListItem {
        public System.Action<IScrollListItem> OnUniformScrollListItemSelected { get; set; }
    }

}
