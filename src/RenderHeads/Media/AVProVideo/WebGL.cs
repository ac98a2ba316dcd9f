namespace RenderHeads.Media.AVProVideo
{
	/// @ingroup AVProVideo
	public static class WebGL
	{
		/// @brief HTTP Live Streaming の読み込みに使用する JavaScript API の種類
		/// @ingroup AVProVideo
		/// WebGL platform で .m3u8 を読み込む拡張子のファイルパス/URLを読み込む際に使すファイルの API （JavaScript) の種別です
		/// @sa MediaPlayer::OpenStream()
		public enum ExternalLibrary
		{
			/// Will not try to use an external library, just load the M3U8 playlist path and let the browser or Unity work it out
			None = 0,
			/// Will use either of Dash.js to play back the M3U8 stream on WebGL if it doesn't work using the standard playback technique (will work in IOS11+)
			DashJs = 1,
			/// Will use either of HLS.js to play back the M3U8 stream on WebGL if it doesn't work using the standard playback technique (will work in IOS11+)
			HlsJs = 2,
			/// Load a custom JavaScript plugin, this is assumed to be inside the outer Unity WebGL project's folder.
			Custom = 3,
		}
	}
}
