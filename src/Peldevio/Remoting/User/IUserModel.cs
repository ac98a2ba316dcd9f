using System;
using Peldevio.Remoting.Persistence;

namespace Peldevio.Remoting.User
{
	/// @brief ユーザー情報のデータのインターフェイス
	/// @ingroup Remoting_User
	public interface IUserModel
	{
		/// @brief プロファイルデータが変更された際に呼び出されるコールバック
		/// @return プロファイルデータ更新後に呼び出されるコールバック
		Action<IUserModel> OnProfileDataChanged { get; set; }
		/// @brief このユーザーモデルが識別するユーザーのデータ
		/// @return ユーザーデータ
		IUserIdentity Identity { get; }
		/// @brief 保存データにアクセスするデリゲート
		/// @return 保存データ操作用のデリゲート
		IUserProfileDelegate ProfileDelegate { get; set; }
		/// @brief 起動回数のユーザープロパティ
		/// @return 起動回数の保存用コンテナ
		UserProperty<int> UseCount { get; }
		/// @brief 課金額のユーザープロパティ
		/// @return 課金額の保存用コンテナ
		UserProperty<float> Revenue { get; }
	}
}
