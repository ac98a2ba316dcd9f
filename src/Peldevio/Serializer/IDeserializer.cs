using System;

namespace Peldevio.Serializer
{
	/// @brief 指定型のデシリアライザーインターフェイス
	/// @ingroup Serializer
	/// @tparam T デシリアライズする型
	public interface IDeserializer<T> {
		/// @brief デシリアライズ処理
		/// @param success デシリアライズ成功時に呼ばれる
		/// @param failure デシリアライズ失敗時に呼ばれる
		void Deserialize(Action<T> success, Action<Exception> failure = null, Action<float> progress = null);
	}
}
