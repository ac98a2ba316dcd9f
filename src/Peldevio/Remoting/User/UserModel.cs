/*
 * Base class for a user's profile data. Its properties send their Set and Add calls through the
 * model to its profile delegate, which maps them to storage paths. Setting ProfileDelegate moves
 * the use-count mapping from the old delegate to the new one, and assigning the same delegate
 * again does nothing.
 */
using System;
using UnityEngine;
using Utility.Collections;

namespace Peldevio.Remoting.User
{
	public abstract class UserModel : BasicObject, IUserModel, IUserPropertyDelegate
	{
		public abstract UserProperty<float> Revenue { get; }

        private UserProperty<int> useCount = new UserProperty<int>();
		public UserModel()
		{
			useCount.PropertyDelegate = this;
		}

		public IUserIdentity Identity { get; set; }

		public Action<IUserModel> OnProfileDataChanged { get; set; }

		public virtual IUserProfileDelegate ProfileDelegate
		{
			get
			{
				return profileDelegate;
			}

			set
			{
				if (value != profileDelegate)
				{
					if (profileDelegate != null)
					{
						profileDelegate.RemovePropertyMapping(this, UseCount);
					}

					profileDelegate = value;

					if (profileDelegate != null)
					{
						// The use count is stored at this path, with 0 as the default when storage
						// has no value.
						profileDelegate.AddPropertyMapping(this, "general/useCount", UseCount, 0);
					}
				}
			}
		}

		private IUserProfileDelegate profileDelegate;

		public UserProperty<int> UseCount { get { return useCount; } }

		/// <summary>
		/// ProfileDelegate must be set before a property's Set or Add is called, since both forward
		/// straight to it.
		/// </summary>
		public void OnSetValue<T>(UserProperty<T> property, T value) where T : IEquatable<T>
		{
			profileDelegate.SetUserProperty(property, value);
		}

		public void OnAddValue<T>(UserProperty<T> property, T value) where T : IEquatable<T>
		{
			profileDelegate.AddUserProperty(property, value);
		}

		public override string ToString()
		{
			return string.Format("[UserModel: UseCount={0}, Revenue={1} ", UseCount.Get(), Revenue.Get());
		}
	}
}
