namespace RenderHeads.Media.AVProVideo
{
	/// @brief メディアの seekable な時間範囲
	///  特殊な動画ストリーミングのメディアでシークできる位置が部分的にある場合に使用されます
	/// @ingroup AVProVideo
	/// @sa MediaPlayer::GetSeekableTimes()
	public struct TimeRange
	{
		/// 開始位置
		public float startTime;
		/// 期間
		public float duration;
	}
}
