/*
 * Defines what identifies a user; implementers must also supply equality against other identities.
 */
using System;

namespace Peldevio.Remoting.User
{
	/// @brief ユーザー識別用のデータのインターフェイス
	/// @ingroup Remoting_User
	public interface IUserIdentity : IEquatable<IUserIdentity>
	{
		/// @brief ユーザーIDを取得する
		/// @return ユーザーID
		string Uid { get; }
        string CommonUserId { get; }
        string Email { get; }
        bool IsRegistered { get; }
    }
}
