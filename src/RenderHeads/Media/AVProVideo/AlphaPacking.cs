namespace RenderHeads.Media.AVProVideo
{
	/// @brief Alpha Packingの種別
	/// @ingroup AVProVideo
	/// @sa MediaPlayer.m_AlphaPacking
	public enum AlphaPacking
	{
		/// No alpha packing.  All the pixels are used for the color.
		None = 0,
		/// A top + bottom alpha packing: Top is color and the bottom is the alpha channel
		TopBottom,
		/// A left + right alpha packing: Left is color and the right is the alpha channel
		LeftRight,
	}
}
