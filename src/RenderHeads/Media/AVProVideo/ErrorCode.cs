namespace RenderHeads.Media.AVProVideo
{
	/// @brief エラー結果
	/// @ingroup AVProVideo
	/// @sa MediaPlayerEvent::EventType::Error
	public enum ErrorCode
	{
		/// エラーはありません。
		None = 0,
		/// ファイルの読み込みに失敗しました。ファイルパス/URLが誤っていないか、またファイルフォーマットが正しいかどうか確認ください。
		LoadFailed = 100,	
		/// ファイルのデコードに失敗しました。サポートされていない Codec の可能性もあります。
		DecodeFailed = 200,
	}
}
