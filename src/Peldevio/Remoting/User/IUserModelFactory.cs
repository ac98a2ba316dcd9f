namespace Peldevio.Remoting.User
{
	/// @brief ユーザー情報のモデルのファクトリーのインターフェイス
	/// @ingroup Remoting_User
	public interface IUserModelFactory
	{
		/// @brief プロファイルのデリゲート
		/// @return プロファイルのデリゲート
		IUserProfileDelegate ProfileDelegate { get; }
		/// @brief ユーザー情報のモデルを生成する
		/// @return ユーザー情報のモデル
		IUserModel CreateUserModel(IUserIdentity identity);
	}
}
