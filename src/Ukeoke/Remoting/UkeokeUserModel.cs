/*
 * Adds a float revenue property to the shared user model and keeps it in the profile under
 * "app_ukeoke/revenue" through whichever profile delegate is set. The factory gives every model it
 * builds its identity and one lazily created delegate, shared by all models from that factory.
 */
using Peldevio.Remoting.User;
using System;
using UnityEngine;

namespace Ukeoke.Remoting
{
	public interface IUkeokeUserModel : IUserModel
	{
		UserProperty<float> Revenue{ get; }
	}

	public class UkeokeUserModel : UserModel, IUkeokeUserModel
	{
		private UserProperty<float> revenue = new UserProperty<float>();

		public UkeokeUserModel()
		{
			revenue.PropertyDelegate = this;
		}

		public override UserProperty<float> Revenue {
			get {
				return revenue;
			}
		}

		public override IUserProfileDelegate ProfileDelegate {
			get { return base.ProfileDelegate; }
			set {
				// Re-setting the same delegate does nothing, so the mapping is never added twice;
				// on a swap the old delegate loses the mapping before the new one gains it,
				// defaulting to 0.0f.
				if (value != base.ProfileDelegate) {
					if (base.ProfileDelegate != null) {
						base.ProfileDelegate.RemovePropertyMapping (this, Revenue);
					}
					base.ProfileDelegate = value;
					if (base.ProfileDelegate != null) {
						base.ProfileDelegate.AddPropertyMapping (this, "app_ukeoke/revenue", Revenue, 0.0f);
					}
				}
			}
		}

	}

	public class UkeokeUserModelFactory : UserModelFactory 
	{
		UserProfileDelegate profileDelegate;

		public override IUserProfileDelegate ProfileDelegate {
			get {
				if (profileDelegate == null) {
					profileDelegate = new UserProfileDelegate ();
				}
				return profileDelegate;
			}
		}

		public override IUserModel CreateUserModel (IUserIdentity identity) {
			// Any exception from construction or the delegate setter is logged before being
			// rethrown.
			try {
				return new UkeokeUserModel{
					Identity = identity,
					ProfileDelegate = ProfileDelegate
				};
			} catch (Exception e) {
				Debug.LogError (e);
				throw e;
			}
		}
	}

}
