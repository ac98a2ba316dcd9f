namespace RenderHeads.Media.AVProVideo
{
	/// @brief ファイルの拡張子から判別したメディアのフォーマット
	/// @ingroup AVProVideo
	/// @sa MediaPlayer::GetFileFormat()
	public enum FileFormat
	{
		/// 不明なフォーマット
		Unknown = 0,
		/// HLS では .m3u8 、 .m3u の拡張子のファイル
		HLS = 1,
		/// MPEG-DASH では .mpd 拡張子のファイル
		DASH = 2,
		/// .isxml 、 .ism の拡張子のファイル
		SmoothStreaming = 3,
	}
}
