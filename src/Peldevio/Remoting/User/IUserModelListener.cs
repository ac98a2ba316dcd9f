namespace Peldevio.Remoting.User 
{
	/// @brief ユーザーモデルが変更された際のリスナーコールバック
	/// @ingroup Remoting_User
	public interface IUserModelListener 
	{
		/// @brief ユーザーモデルが変更された場合に呼び出される
		/// @param user 変更されたユーザーモデル
		void OnUserModelChanged(IUserModel user);
	}
}
