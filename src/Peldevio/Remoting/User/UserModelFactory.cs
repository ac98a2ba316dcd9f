/*
 * Abstract component that supplies a profile delegate and builds user models for given identities.
 */
using UnityEngine;

namespace Peldevio.Remoting.User
{
	public abstract class UserModelFactory : BasicBehaviour, IUserModelFactory
	{
		protected UserModelFactory() { }

		public abstract IUserProfileDelegate ProfileDelegate { get; }

		public abstract IUserModel CreateUserModel(IUserIdentity identity);
	}
}
