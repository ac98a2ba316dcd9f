using System;
using Peldevio.Remoting.User;

namespace Peldevio.Remoting
{
	public interface IUserIdentityConnector : IConnector
	{
		Action<IUserIdentity, string> OnUserIdentityChanged { get; set; }

		IUserIdentity Identity { get; }

		string Password { get; }

		void OnUserAuthenticationChanged(IUserIdentity userIdentity, string password);
	}
}
