/*
 * Keeps each user's profile in the Firebase Realtime Database under the schema version node's
 * users child, keyed by the user's Uid. AttachUserProfile reads the stored record, lets the
 * profile delegate fill in missing values and writes the result back. Only after that write
 * completes does the user become current. Later updates and increments go through the current
 * representation and report an error if none is attached. Changing the current representation
 * removes the old property listeners, adds new ones for the delegate's observed properties and
 * notifies OnUserModelChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Unity.Editor;
using Peldevio.Remoting.User;
using Peldevio.Utility;
using UnityEngine;

namespace Peldevio.Remoting.Persistence
{
    public class FirebaseProfileStorageService : BasicObject, IProfileStorageService
    {
        /// <summary>
        /// This is the root node name, and every user path sits beneath it, so changing it points
        /// the service at a different data tree.
        /// </summary>
        private string schemaVersion = "v0";

        private IUserProfileDelegate profileDelegate;
        private DatabaseReference usersReference;
        /// <summary>
        /// Holds the exact handler added for each observed key, so that the same delegate instance
        /// can later be unsubscribed; keys are not scoped per user, so it holds only one
        /// representation's handlers at a time.
        /// </summary>
        private Dictionary<string, EventHandler<ValueChangedEventArgs>> propertyChangeCallbacks;
        private UserRepresentation currentUserRepresentation;
        private Action<IUserModel> onUserModelChanged;

        /// <summary>
        /// Pairs a user model with that user's database node; all writes for the user go through
        /// its methods.
        /// </summary>
        private class UserRepresentation
        {
            public UserRepresentation(IUserModel userModel, DatabaseReference databaseReference)
            {
                UserModel = userModel;
                DatabaseReference = databaseReference;
            }

            public IUserModel UserModel
            {
                get;
                private set;
            }

            public DatabaseReference DatabaseReference
            {
                get;
                private set;
            }

            /// <summary>
            /// Merges the given pairs into the user node with UpdateChildrenAsync, so children not
            /// named in keyValuePairs are left as they are.
            /// </summary>
            public void UpdateUserProfile(Dictionary<string, object> keyValuePairs, Action onComplete, ErrorCallback onError)
            {
                DatabaseReference.UpdateChildrenAsync(keyValuePairs).ContinueWith(UnityThread.Action<Task>((task) => {
                    // A faulted task also counts as completed, so the fault check must come first
                    // or a failure would call onComplete.
                    if (task.IsFaulted) {
                        Debug.LogError("FirebaseRealtimeDatabase.UserRepresentation.UpdateUserProfile(): failed to update profile data");
                        if (onError != null) {
                            onError(FirebaseConnector.GenerateException("FirebaseRealtimeDatabase.UserRepresentation.UpdateChildrenAsync encountered an error: " + task.Exception));
                        }
                    } else if (task.IsCompleted) {
                        if (onComplete != null) {
                            onComplete();
                        }
                    }
                }));
            }

            /// <summary>
            /// Adds value to the child at key inside a transaction, so that concurrent increments
            /// are not lost. Strings are appended, int, long and bool are summed as long, and float
            /// and double are summed as double.
            /// </summary>
            public void IncrementUserProfile(string key, object value, Action onComplete, ErrorCallback onError)
            {
                // The transaction lambda sets this and the continuation reads it. It is reset on
                // each run because Firebase may rerun the handler when the stored value changes
                // underneath it.
                Exception transactionError = null;
                DatabaseReference.Child(key).RunTransaction((MutableData mutableData) => {
                    transactionError = null;
                    try {
                        Debug.Log("Increment value: " + mutableData.Value + " of type " + (mutableData.Value != null ? mutableData.Value.GetType().ToString() : "NULL") + " by " + value.GetType().ToString() + "\n");
                        if (value is string) {
                            // Example: stored "ab" plus value "c" becomes "abc", and a missing
                            // stored value becomes just "c".
                            mutableData.Value = (mutableData.Value == null ? Convert.ToString(value) : Convert.ToString(mutableData.Value) + Convert.ToString(value));
                        } else if (value is int || value is long || value is bool) {
                            // Example: stored 5 plus value true becomes 6, since
                            // Convert.ToInt64(true) is 1. A stored string that is not numeric
                            // throws, which aborts the transaction.
                            mutableData.Value = (mutableData.Value == null ? Convert.ToInt64(value) : Convert.ToInt64(mutableData.Value) + Convert.ToInt64(value));
                        } else if (value is float || value is double) {
                            mutableData.Value = (mutableData.Value == null ? Convert.ToDouble(value) : Convert.ToDouble(mutableData.Value) + Convert.ToDouble(value));
                        }
                    } catch (Exception e) {
                        Debug.LogError(e);
                        transactionError = e;
                        return TransactionResult.Abort();
                    }
                    // A value whose type matches no branch also reaches this line, so the
                    // transaction commits the current value unchanged.
                    return TransactionResult.Success(mutableData);
                }).ContinueWith(UnityThread.Action<Task>((task) => {
                    // The captured transactionError is checked alongside the task fault, so an
                    // abort raised inside the handler is still reported through onError.
                    if (task.IsFaulted || transactionError != null) {
                        Debug.LogError("FirebaseRealtimeDatabase.UserRepresentation.IncrementUserProfile(): failed to update profile data: " + task.Exception);
                        if (onError != null) {
                            onError(transactionError != null
                                ? FirebaseConnector.GenerateException("FirebaseRealtimeDatabase.UserRepresentation.RunTransaction.Func encountered an error: " + transactionError)
                                : FirebaseConnector.GenerateException("FirebaseRealtimeDatabase.UserRepresentation.RunTransaction encountered an error: " + task.Exception));
                        }
                    } else if (task.IsCompleted) {
                        if (onComplete != null) {
                            onComplete();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Points the default Firebase app at firebaseUrl, builds the users reference and registers
        /// itself as the delegate's storage service, so profileDelegate must not be null.
        /// </summary>
        public FirebaseProfileStorageService(string firebaseUrl, IUserProfileDelegate profileDelegate)
        {
            propertyChangeCallbacks = new Dictionary<string, EventHandler<ValueChangedEventArgs>>();

            FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, firebaseUrl);
            usersReference = FirebaseDatabase.DefaultInstance.GetReference(schemaVersion).Child("/users");

            this.profileDelegate = profileDelegate;
            profileDelegate.StorageService = this;
        }

        private UserRepresentation CurrentUserRepresentation
        {
            get { return currentUserRepresentation; }
            // Setting the same instance again does nothing. Setting null only removes listeners
            // and does not call OnUserModelChanged.
            set {
                if (value != currentUserRepresentation) {
                    // Old listeners are removed before the field changes, because
                    // AddProfileListeners would throw on keys still held in
                    // propertyChangeCallbacks.
                    if (currentUserRepresentation != null) {
                        RemoveProfileListeners(currentUserRepresentation);
                    }
                    currentUserRepresentation = value;
                    if (currentUserRepresentation != null) {
                        AddProfileListeners(currentUserRepresentation);
                        if (OnUserModelChanged != null) {
                            OnUserModelChanged(currentUserRepresentation.UserModel);
                        }
                    }
                }
            }
        }

        public Action<IUserModel> OnUserModelChanged
        {
            get { return onUserModelChanged; }
            set { onUserModelChanged = value; }
        }

        public IUserModel CurrentUser
        {
            get {
                return (currentUserRepresentation == null ? null : currentUserRepresentation.UserModel);
            }
        }

        public void AttachUserProfile(IUserModel user, Action onComplete, ErrorCallback onError)
        {
            Debug.Log("AttachUserProfile (" + user.Identity.Uid + ")\n");

            DatabaseReference userReference = usersReference.Child(user.Identity.Uid);
            // The continuation may run off Unity's main thread, so all handling is queued into the
            // update loop with ExecuteInUpdate.
            userReference.GetValueAsync().ContinueWith((Task<DataSnapshot> task) =>
            {
                UnityThread.ExecuteInUpdate(() =>
                {
                    try {
                        if (task.IsFaulted) {
                            Debug.LogError("FirebaseRealtimeDatabase.AttachUserProfile(): failed to read profile data");
                            if (onError != null) {
                                onError(FirebaseConnector.GenerateException("DatabaseReference.GetValueAsync encountered an error: " + task.Exception));
                            }
                        } else if (task.IsCompleted) {
                            // A missing record becomes an empty map. The as cast yields null when
                            // the stored value is not a dictionary, and that null is passed on to
                            // the delegate.
                            Dictionary<string,object> userRecord = ((task.Result != null && task.Result.Value != null) ? task.Result.Value as Dictionary<string, object> : new Dictionary<string, object>());
                            Dictionary<string,object> keyValuePairs = profileDelegate.FillMissingValues(userRecord);
                            UserRepresentation userRepresentation = new UserRepresentation(user, userReference);
                            // The user becomes current only once the filled values are written; if
                            // the write fails, onError fires and the previous user stays current.
                            userRepresentation.UpdateUserProfile(keyValuePairs, () => { 
                                CurrentUserRepresentation = userRepresentation; 
                                if (onComplete != null) {
                                    onComplete();
                                }
                            }, onError);
                        }
                    } catch (Exception e) {
                        Debug.LogError("AttachUserProfile encountered an error: " + e + "\n");
                        if (onError != null) {
                            onError(FirebaseConnector.GenerateException("DatabaseReference.GetValueAsync encountered an error", e));
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Clearing the current user unsubscribes its listeners, and no OnUserModelChanged
        /// notification is sent.
        /// </summary>
        public void DetachUserProfile()
        {
            CurrentUserRepresentation = null;
        }

        /// <summary>
        /// Wraps the single pair in a dictionary so that it takes the same merge path as multi-key
        /// updates.
        /// </summary>
        public void UpdateUserProfile(string key, object value, Action onComplete, ErrorCallback onError)
        {
            Debug.Log("FirebaseRealtimeDatabase.UpdateUserProfile (" + key + ", " + value + ")");
            Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
            keyValuePairs.Add(key, value);
            UpdateUserProfile(keyValuePairs, onComplete, onError);
        }

        public void UpdateUserProfile(Dictionary<string, object> keyValuePairs, Action onComplete, ErrorCallback onError)
        {
            Debug.Log("FirebaseRealtimeDatabase.UpdateUserProfile ( ... )");
            if (CurrentUserRepresentation != null) {
                CurrentUserRepresentation.UpdateUserProfile(keyValuePairs, onComplete, onError);
            } else {
                Debug.LogError("FirebaseRealtimeDatabase.UpdateUserProfile(): current user profile not initialized");
                if (onError != null) {
                    onError(FirebaseConnector.GenerateException("FirebaseRealtimeDatabase.UpdateUserProfile(): current user profile not initialized"));
                }
            }
        }

        public void IncrementUserProfile(string key, object value, Action onComplete, ErrorCallback onError)
        {
            Debug.Log("FirebaseRealtimeDatabase.IncrementUserProfile (" + key + ", " + value + ")");
            if (CurrentUserRepresentation != null) {
                CurrentUserRepresentation.IncrementUserProfile(key, value, onComplete, onError);
            } else {
                Debug.LogError("FirebaseRealtimeDatabase.IncrementUserProfile(): current user profile not initialized");
                if (onError != null) {
                    onError(FirebaseConnector.GenerateException("FirebaseRealtimeDatabase.IncrementUserProfile(): current user profile not initialized"));
                }
            }
        }

        /// <summary>
        /// Subscribed to the whole user node, this handler only logs read errors or the presence of
        /// a current user and does not forward any values.
        /// </summary>
        private void OnDatabaseProfileChanged(object sender, ValueChangedEventArgs args)
        {
            if (args.DatabaseError != null) {
                Debug.LogError("OnDatabaseProfileChanged(): Failed to read data from database: " + args.DatabaseError.Message);
                return;
            }

            if ((currentUserRepresentation != null) && (currentUserRepresentation.DatabaseReference != null)) {
                Debug.Log("OnDatabaseProfileChanged(): user profile exists");
            }
        }

        private void AddProfileListeners(UserRepresentation userRepresentation)
        {
            // Each iteration declares its own keyCapture, so every handler is bound to its own key
            // and not to the last one.
            foreach (string keyCapture in profileDelegate.ObservedProperties(userRepresentation.UserModel)) {
                DatabaseReference childReference = userRepresentation.DatabaseReference.Child(keyCapture);
                EventHandler<ValueChangedEventArgs> callback = (object sender, ValueChangedEventArgs args) => {
                    if (args.Snapshot != null) {
                        profileDelegate.OnUserPropertyStorageChanged(userRepresentation.UserModel, keyCapture, args.Snapshot.Value);
                    }
                };
                // Add throws if the key is already present, which is why the previous user's
                // handlers must be removed first.
                propertyChangeCallbacks.Add(keyCapture, callback);
                childReference.ValueChanged += callback;
            }
            userRepresentation.DatabaseReference.ValueChanged += OnDatabaseProfileChanged;
        }

        private void RemoveProfileListeners(UserRepresentation userRepresentation)
        {
            userRepresentation.DatabaseReference.ValueChanged -= OnDatabaseProfileChanged;
            // Assumes ObservedProperties returns the same keys as when the listeners were added; a
            // key missing from propertyChangeCallbacks throws KeyNotFoundException.
            foreach (string key in profileDelegate.ObservedProperties(userRepresentation.UserModel)) {
                DatabaseReference childReference = userRepresentation.DatabaseReference.Child(key);
                EventHandler<ValueChangedEventArgs> callback = propertyChangeCallbacks[key];
                childReference.ValueChanged -= callback;
                propertyChangeCallbacks.Remove(key);
            }
        }
    }
}
