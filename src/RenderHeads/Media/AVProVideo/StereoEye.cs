namespace RenderHeads.Media.AVProVideo
{
	/// @brief ステレオ用の左右情報
	/// @ingroup AVProVideo
	/// @sa MediaPlayer.m_DisplayDebugStereo
	public enum StereoEye
	{
		/// 左右箇所表示なし
		Both = 0,
		/// 左目用の動画部分のみ使用
		Left = 1,
		/// 右目用の動画部分のみ使用
		Right = 2,
	}
}
