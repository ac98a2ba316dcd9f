namespace RenderHeads.Media.AVProVideo
{
	/// @brief 動画の向きの種類
	/// @ingroup AVProVideo
	/// @sa MediaPlayer.m_Orientation
	public enum Orientation
	{
		/// 動画は横長の向きで、通常の向きです。
		Landscape = 0,
		/// 動画は横長の向きで、180度回転しています。
		LandscapeFlipped = 1,
		/// 動画は縦長の向きで、右側に90度回転しています。
		Portrait = 2,
		/// 動画は縦長の向きで、左側に90度回転しています。
		PortraitFlipped = 3,
	}
}
