/*
 * Keeps the signed-in account identity and password and persists them in two places under one key:
 * the email in a cloud-persisted value, and the uid and password in a secure one. Begin creates
 * both stores, fills missing ones with blank records, and starts a coroutine that rebuilds the
 * in-memory identity and password from them one frame later and then calls onComplete.
 * Authentication changes and the simulated id change rewrite both stores with a fresh UTC
 * timestamp, and FlushData blanks them. Identity is non-null only after that coroutine has
 * finished.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Peldevio.Remoting.Core;
using Peldevio.Remoting.Persistence;

namespace Peldevio.Remoting.Authentication {
    public class UserIdentityConnector : BasicBehaviour, IRemotingService {
        /// <summary>
        /// Both persisted values share this key, one in each store.
        /// </summary>
        private const string UserIdentityKey = "peldevio.remoting.user_identity_connector.user_identity";

        [Serializable]
        private class CloudUserIdentity : IEquatable<CloudUserIdentity> {
            public string email;
            public DateTime timestamp;
            public int version;

            public bool Equals(CloudUserIdentity rhs) {
                return rhs != null
                    && email == rhs.email
                    && timestamp == rhs.timestamp
                    && version == rhs.version;
            }

            public override string ToString() {
                return string.Format("[CloudUserIdentity email={0}, timestamp={1}, version={2}]", email, timestamp, version);
            }
        }

        [Serializable]
        private class KeychainUserIdentity : IEquatable<KeychainUserIdentity> {
            public string uid;
            public string password;
            public DateTime timestamp;
            public int version;

            public bool Equals(KeychainUserIdentity rhs) {
                return rhs != null
                    && uid == rhs.uid
                    && password == rhs.password
                    && timestamp == rhs.timestamp
                    && version == rhs.version;
            }

            public override string ToString() {
                // Leaves the password out, so logs built from this text, such as Store's, do not
                // show it.
                return string.Format("[KeychainUserIdentity uid={0}, timestamp={1}, version={2}]", uid, timestamp, version);
            }
        }

        /// Account identity (no password)
        private UserIdentity identity;

        /// Cloud-persisted version of the identity (no password)
        private CloudPersistentValue<CloudUserIdentity> cloudIdentity;

        /// Keychain-persisted version of the identity (includes password)
        private SecureCloudPersistentValue<KeychainUserIdentity> keychainIdentity;

        public Action<IUserIdentity> OnUserIdentityChanged { get; set; }
        public IUserIdentity Identity { get { return identity; } }
        /// <summary>
        /// Holds the password recalled at start or last passed to OnUserAuthenticationChanged;
        /// Store reads it from here.
        /// </summary>
        public string Password { get; set; }
        
        public void Begin(Action onComplete, ErrorCallback onError) {
            Debug.Log("NI UserIdentityConnector.Begin()");
            cloudIdentity = new CloudPersistentValue<CloudUserIdentity>(UserIdentityKey);
            keychainIdentity = new SecureCloudPersistentValue<KeychainUserIdentity>(UserIdentityKey);

            // Blank records keep later reads of Value non-null, so Recall can dereference both.
            if (cloudIdentity.Value == null) {
                cloudIdentity.Value = new CloudUserIdentity();
            }

            if (keychainIdentity.Value == null) {
                keychainIdentity.Value = new KeychainUserIdentity();
            }

            StartCoroutine(BeginInternal(onComplete, onError));
        }

        private IEnumerator BeginInternal(Action onComplete, ErrorCallback onError) {
            if(cloudIdentity.Value == null) {
                cloudIdentity.Value = new CloudUserIdentity();
            }
            
            Debug.Log("UserIdentityConnector.cloudIdentity = " + JsonUtility.ToJson(cloudIdentity.Value) + "\n");
            // Incoming cloud values are written back only when they differ in email, timestamp or
            // version.
            cloudIdentity.OnValueChanged = value => {
                if (!cloudIdentity.Value.Equals(value)) {
                    cloudIdentity.Value = value;
                }
            };
            
            // Waits one frame before reading the stores back.
            yield return null;

            Debug.Log("UserIdentityConnector.Complete ()\n");
            var data = Recall();
            if (data != null) {
                identity = data.Item1;
                Password = data.Item2;
            } else {
                // Fallback used only when Recall finds no cloud record.
                identity = new UserIdentity();
            }

            if (onComplete != null) {
                onComplete();
            }
        }
        
        private void Store(UserIdentity identity, string password) {
            Debug.Log("UserIdentityConnector.Store ()\n");
            // Both records get the same UTC timestamp and version 1.
            var timestamp = DateTime.Now.ToUniversalTime();
            var version = 1;
            
            // A null uid, password or email is stored as an empty string, so a later Recall
            // returns empty strings rather than nulls.
            keychainIdentity.Value = new KeychainUserIdentity {
                uid = identity.Uid ?? string.Empty,
                password = Password ?? string.Empty,
                timestamp = timestamp,
                version = version
            };
            cloudIdentity.Value = new CloudUserIdentity {
                email = identity.Email ?? string.Empty,
                timestamp = timestamp,
                version = version
            };

            Debug.Log("UserIdentityConnector.Store ():\nCloud: " + cloudIdentity.Value + "\nKeychain: " + keychainIdentity.Value + "\n");
        }
        
        private Tuple<UserIdentity, string> Recall() {
            Debug.Log("UserIdentityConnector.Recall ()\n");
            // With the blank records that Begin creates, the result has a null email and uid, so
            // IsRegistered is false.
            if (cloudIdentity.Value != null) {
                var uid = new UserIdentity {
                    Email = cloudIdentity.Value.email,
                    Uid = keychainIdentity.Value.uid
                };
                var password = keychainIdentity.Value.password;
                Debug.Log("Updated from cloud: " + uid + "\ntimestamp: " + cloudIdentity.Value.timestamp + "\n");
                return new Tuple<UserIdentity, string>(uid, password);
            } else {
                Debug.Log("UserIdentityConnector.Recall (): No data found from cloud.\n");
                return null;
            }
        }

        public void OnUserAuthenticationChanged(IUserIdentity userIdentity, string password) {
            Debug.Log("UserIdentityConnector.OnUserAuthenticationChanged (" + userIdentity + ")\n");
            // Needs the startup coroutine to have set identity. Stores only when the uid, email or
            // password differ, and keeps a copy rather than the caller's object.
            // OnUserIdentityChanged is not raised here.
            if (!identity.Equals(userIdentity) || password != Password) {
                identity = new UserIdentity {
                    Email = userIdentity.Email,
                    Uid = userIdentity.Uid
                };
                Password = password;
                Store(identity, Password);
            } else {
                Debug.Log("...no actual changes, omitting cloud store.\nIdentity was: " + identity + "\n");
            }
        }

        public void FlushData() {
            Debug.Log("UserIdentityConnector.FlushData ()");
            // Only the stores are blanked; identity and Password in memory keep their values until
            // the next start.
            cloudIdentity.Value = new CloudUserIdentity();
            keychainIdentity.Value = new KeychainUserIdentity();
        }
        
        public void SimulateFirebaseIdChange(string firebaseId) {
            // Keeps the current email, swaps in the given uid, persists with the current Password
            // and then notifies OnUserIdentityChanged.
            identity = new UserIdentity {
                Email = identity.Email,
                Uid = firebaseId
            };
            Store(identity, Password);
            if (OnUserIdentityChanged != null) {
                OnUserIdentityChanged(identity);
            }
        }
    }
}
