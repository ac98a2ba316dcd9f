namespace RenderHeads.Media.AVProVideo
{
	/// @brief MediaPlayer コンポーネントを継承するインターフェイス
	/// @ingroup AVProVideo
	///  MediaPlayer コンポーネントを継承するマイメディアでは必ず MediaPlayer.IMediaPlayer.OnEnable(),
	/// MediaPlayer.IMediaPlayer.Update(), MediaPlayer.IMediaPlayer.Render() を実装する必要があります。
	public interface IMediaPlayer
	{
		/// @brief 初期化を行います
		void OnEnable();
		/// @brief 時間経過処理を行います
		void Update();
		/// @brief レンダリング処理を行います
		void Render();
	}
}
