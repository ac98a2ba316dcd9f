using System;

namespace Peldevio.Remoting.User
{
	/// @brief ユーザープロパティへのアクセッサのデリゲート
	/// @ingroup Remoting_User
	public interface IUserPropertyDelegate
	{
		/// @brief 任意の値を設定するとき呼ばれる処理を記述する
		/// @param property 属性
		/// @param value 値
		void OnSetValue<T>(UserProperty<T> property, T value) where T : IEquatable<T>;
		/// @brief 任意の値を追加するとき呼ばれる処理を記述する
		/// @param property 属性
		/// @param value 値
		void OnAddValue<T>(UserProperty<T> property, T value) where T : IEquatable<T>;
	}
}
