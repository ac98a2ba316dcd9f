using System;

namespace Peldevio.Serializer
{
	/// @brief 指定型のシリアライザーインターフェイス
	/// @ingroup Serializer
	/// @tparam T シリアライズする型
	public interface ISerializer<T>
	{
		/// @brief シリアライズ処理
		/// @param item シリアライズする対象
		/// @param success シリアライズ成功時に呼ばれる
		/// @param failure シリアライズ失敗時に呼ばれる
		void Serialize(T item, Action success = null, Action<Exception> failure = null, Action<float> progress = null);
	}
}
