namespace RenderHeads.Media.AVProVideo
{
	/// @brief Stero Packingの種別
	/// @ingroup AVProVideo
	/// @sa MediaPlayer.m_StereoPacking
	public enum StereoPacking
	{
		/// No stereo packing.
		None = 0,
		/// A top + bottom stereo packing: Top frame + Bottom frame
		TopBottom,
		/// A left + right stereo packing: Left frame + Right frame
		LeftRight,
		/// Custom UV ranges, this is used when you want to control the UV stereo packing via the material. Used for the Oculus 360 video plugin integration.
		CustomUV
	}
}
