namespace RenderHeads.Media.AVProVideo
{
	/// @ingroup AVProVideo
	public static class Android
	{
		/// @brief Androidで使用する映像再生APIの種別
		/// @ingroup AVProVideo
		public enum VideoApi
		{
			/// MediaPlayer API is used for decoding, this is the default API.  MediaPlayer uses the native Android hardware decoding
			MediaPlayer = 1,
			/// ExoPlayer API is used for decoding.  Must build your app with Gradle.  ExoPlayer is the recommended API for the latest Android devices (C# .NET 4.x support required in player settings)
			ExoPlayer = 2,
		}
	}
}
