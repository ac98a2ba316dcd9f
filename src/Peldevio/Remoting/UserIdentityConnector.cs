/*
 * Keeps the user's identity in two persisted values under one key: a cloud value holding the email
 * and a secure value holding the uid and password. Begin creates both and fills empty ones with
 * blank records. A coroutine then watches the cloud value, waits a frame and rebuilds the identity
 * from both records before completing. Authentication changes are compared with the current
 * identity and stored only when they differ. Every rebuild or change is announced through
 * OnUserIdentityChanged.
 */
#define UTILITY_LOG_MESSAGE

namespace Peldevio.Remoting
{
	using Peldevio.Persistence;
	using System;
	using System.Collections;
	using UnityEngine;
	using User;
	using Peldevio.Utility;

	public class UserIdentityConnector : BasicConnectorBehaviour, IUserIdentityConnector
	{
		/// <summary>
		/// Shared by the cloud and secure values created in Begin.
		/// </summary>
		private const string UserIdentityKey = "peldevio.remoting.user_identity_connector.user_identity";

		[Serializable]
		private class CloudUserIdentity : IEquatable<CloudUserIdentity>
		{
			public string email;
			public DateTime timestamp;
			public int version;

			/// <summary>
			/// Compares every field, including timestamp and version, so a record rewritten later
			/// with the same email still counts as different.
			/// </summary>
			public bool Equals ( CloudUserIdentity rhs )
			{
				return rhs != null && email == rhs.email && timestamp == rhs.timestamp && version == rhs.version;
			}

			public override string ToString ()
			{
				return string.Format("[CloudUserIdentity email={0}, timestamp={1}, version={2}]", email, timestamp, version);
			}
		}

		[Serializable]
		private class KeychainUserIdentity : IEquatable<KeychainUserIdentity>
		{
			public string uid;
			public string password;
			public DateTime timestamp;
			public int version;

			public bool Equals ( KeychainUserIdentity rhs )
			{
				return rhs != null && uid == rhs.uid && password == rhs.password && timestamp == rhs.timestamp && version == rhs.version;
			}

			public override string ToString ()
			{
				return string.Format("[KeychainUserIdentity uid={0}, timestamp={1}, version={2}]", uid, timestamp, version);
			}
		}

		private UserIdentity identity;

		private CloudPersistentValue<CloudUserIdentity> cloudIdentity;
		private SecureCloudPersistentValue<KeychainUserIdentity> keychainIdentity;

		public System.Action<IUserIdentity, string> OnUserIdentityChanged { get; set; }

		public IUserIdentity Identity { get { return identity; } }

		public string Password { get; set; }

		public override void Begin ( Action onComplete, ErrorCallback onError )
		{
			UnityEngine.Debug.Log("UserIdentityConnector.Begin()\n");

			cloudIdentity = new CloudPersistentValue<CloudUserIdentity>(UserIdentityKey);
			keychainIdentity = new SecureCloudPersistentValue<KeychainUserIdentity>(UserIdentityKey);

			if ( cloudIdentity.Value == null )
			{
				cloudIdentity.Value = new CloudUserIdentity();
			}

			if ( keychainIdentity.Value == null )
			{
				keychainIdentity.Value = new KeychainUserIdentity();
			}

			StartCoroutine(BeginInternal(onComplete, onError));
		}

		private IEnumerator BeginInternal ( Action onComplete, ErrorCallback onError )
		{
			if ( cloudIdentity.Value == null )
			{
				cloudIdentity.Value = new CloudUserIdentity();
			}

			UnityEngine.Debug.Log("UserIdentityConnector.cloudIdentity = " + UnityEngine.JsonUtility.ToJson(cloudIdentity.Value) + "\n");

			// A remote update is applied only when it differs field by field, so an identical
			// value delivered again triggers no rebuild or notification.
			cloudIdentity.OnValueChanged = ( value ) =>
			{
				if ( !cloudIdentity.Value.Equals(value) )
				{
					cloudIdentity.Value = value;

					UpdateIdentity();
				}
			};

			// The first rebuild and notification happen one frame after Begin, not inside it.
			yield return null;

			UpdateIdentity();

			UnityEngine.Debug.Log("UserIdentityConnector.Complete ()\n");

			if ( onComplete != null )
			{
				onComplete();
			}
		}

		private void UpdateIdentity ()
		{
			// Recall returns null only when the cloud value is null; then an empty identity is
			// used and Password keeps its previous value.
			Tuple<UserIdentity, string> info = Recall();

			if ( info != null )
			{
				identity = info.Item1;
				Password = info.Item2;
			}
			else
			{
				identity = new UserIdentity();
			}//else

			if ( OnUserIdentityChanged != null )
			{
				OnUserIdentityChanged(identity, Password);
			}
		}

		private void Store ( UserIdentity identity, string password )
		{
			UnityEngine.Debug.Log("UserIdentityConnector.Store ()\n");

			// Both records receive the same UTC timestamp and version 1.
			DateTime now = DateTime.Now.ToUniversalTime();
			int version = 1;

			// Null uid, password or email are stored as empty strings; the password written is
			// read from the Password property.
			keychainIdentity.Value = new KeychainUserIdentity
			{
				uid = identity.Uid ?? string.Empty,
				password = Password ?? string.Empty,
				timestamp = now,
				version = version
			};

			cloudIdentity.Value = new CloudUserIdentity
			{
				email = identity.Email ?? string.Empty,
				timestamp = now,
				version = version
			};

			UnityEngine.Debug.Log("UserIdentityConnector.Store ():\n" +
			"Cloud: " + cloudIdentity.Value + "\nKeychain: " + keychainIdentity.Value + "\n");
		}

		private Tuple<UserIdentity, string> Recall ()
		{
			UnityEngine.Debug.Log("UserIdentityConnector.Recall ()\n");

			if ( cloudIdentity.Value != null )
			{
				// The email comes from the cloud record, the uid and password from the secure
				// record, which Begin has already filled if it was empty.
				UserIdentity identity = new UserIdentity
				{
					Email = cloudIdentity.Value.email,
					Uid = keychainIdentity.Value.uid
				};
				string password = keychainIdentity.Value.password;

				UnityEngine.Debug.Log("Updated from cloud: " + identity + "\n" +
				"timestamp: " + cloudIdentity.Value.timestamp + "\n");

				return new Tuple<UserIdentity, string>(identity, password);
			}
			else
			{
				UnityEngine.Debug.Log("UserIdentityConnector.Recall (): No data found from cloud.\n");
			}//else

			return null;
		}

		public void OnUserAuthenticationChanged ( IUserIdentity userIdentity, string password )
		{
			UnityEngine.Debug.Log("UserIdentityConnector.OnUserAuthenticationChanged (" + userIdentity + ", password = '" + ( password == null ? "NULL" : "***" ) + "')\n");

			// Requires identity to be set by Begin's first rebuild. An empty or null incoming
			// password counts as a change only if a password is currently held. For example, null
			// against "" is no change, while "a" against "" is.
			if ( !identity.Equals(userIdentity) ||
				( string.IsNullOrEmpty(password) ? !string.IsNullOrEmpty(Password) : password != Password ) )
			{
				UnityEngine.Debug.Log("...identity has changed.\nIdentity was: " + identity + ", password = '" + ( Password == null ? "NULL" : "***" ) + "'\n");

				// Copies Email and Uid into a new object rather than keeping the caller's
				// instance.
				identity = new UserIdentity
				{
					Email = userIdentity.Email,
					Uid = userIdentity.Uid
				};

				Password = password;

				Store(identity, Password);

				if ( OnUserIdentityChanged != null )
				{
					OnUserIdentityChanged(identity, Password);
				}//if
			}
			else
			{
				UnityEngine.Debug.Log("...no actual changes, omitting cloud store.\nIdentity was: " + identity + ", password = '" + ( Password == null ? "NULL" : "***" ) + "'\n");
			}
		}

		public void FlushData ()
		{
			UnityEngine.Debug.Log("UserIdentityConnector.FlushData ()");

			// Overwrites both persisted records with blank ones; the in-memory identity and
			// Password are not touched here.
			cloudIdentity.Value = new CloudUserIdentity();
			keychainIdentity.Value = new KeychainUserIdentity();
		}

		/// <summary>
		/// Replaces only the uid and keeps email and password, then stores both records and
		/// notifies listeners as a real change would.
		/// </summary>
		public void SimulateFirebaseIdChange ( string firebaseId )
		{
			identity = new UserIdentity
			{
				Email = identity.Email,
				Uid = firebaseId
			};

			Store(identity, Password);

			if ( OnUserIdentityChanged != null )
			{
				OnUserIdentityChanged(identity, Password);
			}
		}
	}
}
