using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
	/// @brief ファイルをデコードしてTexture を出力するメディアの処理を行うインターフェース
	/// @ingroup AVProVideo
	public interface IMediaProducer
	{
		/// @brief Texture の数を返します。通常のメディアは 1 を返すようになっています。
		/// @return Texture の数
		int GetTextureCount();
		/// @brief 指定インデックスのTexture を返します。
		/// @param index テクスチャのインデックス
		/// @return Texture
		Texture GetTexture( int index = 0 );
		/// @brief 現在再生されている Texture のフレーム数を返します
		/// @return フレーム数
		int GetTextureFrameCount();
		/// @brief フレーム数を取得するプラットフォームかどうかを返します
		/// @return フレーム数を取得できるかどうか
		bool SupportsTextureFrameCount();
		/// @brief Texture のタイムスタンプを返します。
		/// @return Texture のタイムスタンプ
		long GetTextureTimeStamp();
		/// @brief Texture の YpCbCr パラメーターを返します
		/// @return YpCbCr パラメーター
		Matrix4x4 GetYpCbCrTransform();
		/// @brief Texture が上下反転しているかどうかを返します。
		/// @return Texture が上下反転しているかどうか
		bool RequiresVerticalFlip();
	}
}
