namespace RenderHeads.Media.AVProVideo
{
	/// @brief 字幕を取得するインターフェイス
	/// @ingroup AVProVideo
	public interface IMediaSubtitles
	{
		/// @brief SRT フォーマットの文字列から字幕データを読み込みます。
		/// @param data SRT フォーマットの文字列
		bool LoadSubtitlesSRT(string data);
		/// @brief 現在の字幕のインデックス
		/// @return 現在の字幕のインデックス
		int GetSubtitleIndex();
		/// @brief 現在の字幕の文字列
		/// @return 現在の字幕の文字列
		string GetSubtitleText();
	}
}
