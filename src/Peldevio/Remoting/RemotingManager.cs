/*
 * Runs a single remote-services session as a state machine: Start registers the one instance and
 * creates its services, and Begin builds the states and enters launch. From launch, control moves
 * through waiting for connectivity, connector initialization and authentication to operating, and
 * drops to an error state when a step fails. Every step looks up its connectors by interface in
 * the serialized behaviour list. Static members give the rest of the game the current user, state,
 * analytics, storage, config and events. Register, SignIn and SignOut re-enter authentication with
 * a new credential action, but only while the session is operating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Peldevio.Remoting.User;
using Peldevio.Remoting.Utility;
using Peldevio.Remoting.Authentication;
using Peldevio.Remoting.Analytics;
using Peldevio.Remoting.Persistence;
using Peldevio.Remoting.Storage;
using Peldevio.Utility.Collections;

namespace Peldevio.Remoting
{
	public sealed class RemotingManager : BasicBehaviour
	{
		[Serializable]
		public class UnityEventWithUserIdentity : UnityEvent<IUserIdentity> { }

		[Serializable]
		public class UnityEventWithUserModel : UnityEvent<IUserModel> { }

		[Serializable]
		public class UnityEventWithRemotingState : UnityEvent<State> { }

		/// <summary>
		/// Every connector lookup filters this list by interface, and its order decides which match
		/// First() returns.
		/// </summary>
		[SerializeField]
		private List<MonoBehaviour> remotingServices;

		[SerializeField]
		private UserModelFactory userModelFactory;

		[SerializeField]
		private UnityEventWithUserIdentity onUserIdentityChanged;

		[SerializeField]
		private UnityEventWithUserModel onUserModelChanged;

		[SerializeField]
		private UnityEventWithRemotingState onStateChanged;

		/// <summary>
		/// Set in Start from the first identity connector in the list; authentication reads its
		/// current identity and password.
		/// </summary>
		private IUserIdentityConnector UserIdentity { get; set; }

		private AnalyticsService analytics;
		private IAssetDownloader storage;

		private IAuthenticationService authentication;

		private IUserModel currentUser = null;
		private IRemoteConfig remoteConfig;

		public static IUserModel CurrentUser
		{
			get { return Instance != null ? Instance.currentUser : null; }
		}

		public static State CurrentState
		{
			// No instance gives Uninitialized, and a null machine state (before Begin, or while
			// Begin resets it) gives Started. The launch and initialization states both report
			// Initializing.
			get { return Instance == null ? State.Uninitialized : Instance.fsm.CurrentState == null ? State.Started : Instance.fsm.CurrentState.RemotingState; }
		}

		public static IAnalytics Analytics
		{
			get { return Instance != null ? Instance.analytics : null; }
		}

		public static IAssetDownloader Storage
		{
			get { return Instance.storage; }
		}

		public static IRemoteConfig Config
		{
			get { return Instance != null ? Instance.remoteConfig : null; }
		}

		public static UnityEventWithUserIdentity OnUserIdentityChanged
		{
			get { return Instance.onUserIdentityChanged; }
		}

		public static UnityEventWithUserModel OnUserModelChanged
		{
			get { return Instance.onUserModelChanged; }
		}

		public static UnityEventWithRemotingState OnStateChanged
		{
			get { return Instance.onStateChanged; }
		}

		public static Action OnStarted { get; set; }

		/// <summary>
		/// Coroutine that yields one frame at a time until Operating is reached; if the machine
		/// settles in Error it keeps waiting.
		/// </summary>
		public static IEnumerator WaitForOperating()
		{
			while (CurrentState != State.Operating) { yield return null; }
		}

		private static RemotingManager instance;

		private static RemotingManager Instance { get { return instance; } }

		/// <summary>
		/// The authentication service is assigned only after connectors have initialized, so its
		/// presence marks initialization as done and steers the authentication state's Enter.
		/// </summary>
		private bool IsInitialized
		{
			get { return authentication != null; }
		}

		private void Start()
		{
			UserIdentity = this.Connectors<IUserIdentityConnector>().First();

			// Only one manager may exist, because the static accessors read this single instance.
			if (instance != null) { throw new Exception("Attempt to instanciate multiple remoting managers"); }

			instance = this;

			analytics = new AnalyticsService();
			storage = new FirebaseAssetDownloader();
			remoteConfig = new FirebaseRemoteConfig();

			// Forwards every machine transition to the serialized UnityEvent. A null state, as set
			// at the start of Begin, is reported as Initializing, and listener exceptions are
			// logged so they do not break the transition.
			fsm.OnStateChanged += state =>
			{
				try
				{
					OnStateChanged.Invoke(state != null ? state.RemotingState :
										  State.Initializing);
				}
				catch(Exception exception)
				{
					Debug.LogError(exception);
				}
			};

			// Listeners assigned before Start run here, after the services exist but before Begin.
			if(OnStarted != null) 
				OnStarted();
		}

		public static void Begin()
		{
			Instance.BeginInternal();
		}

		private StateMachine fsm = new StateMachine();

		private StateMachine.State launchState;
		private StateMachine.State connectivityState;
		private StateMachine.State initializationState;
		private StateMachine.State authenticationState;
		private StateMachine.State operatingState;
		private StateMachine.State failureState;

		/// <summary>
		/// Rebuilds all six states on each call, so a repeated Begin replaces the earlier handlers.
		/// Setting the current state to null first runs the previous state's Exit.
		/// </summary>
		private void BeginInternal()
		{
			fsm.CurrentState = null;

			launchState = new StateMachine.State { RemotingState = State.Initializing };
			connectivityState = new StateMachine.State { RemotingState = State.WaitingConnectivity };
			initializationState = new StateMachine.State { RemotingState = State.Initializing };
			authenticationState = new StateMachine.State { RemotingState = State.Authenticating };
			operatingState = new StateMachine.State { RemotingState = State.Operating };
			failureState = new StateMachine.State { RemotingState = State.Error };

			// When online, launch goes straight to authentication; on the first run, that state's
			// Enter redirects to initialization because no authentication service exists yet.
			launchState.Enter = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Enter launch state");

				if(Connectivity.HasConnectivity)
				{
					fsm.CurrentState = authenticationState;
				}

				else
				{
					fsm.CurrentState = connectivityState;
				}
			};

			launchState.Exit = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Exit launch state");
			};

			connectivityState.Enter = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Enter connectivity state");
				// The handler is subscribed on Enter and removed on Exit, so connectivity events
				// move the machine only while it waits in this state.
				Connectivity.onConnectivityChanged += connectivityState.OnConnectivityChanged;
			};

			connectivityState.Exit = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Exit connectivity state");
				Connectivity.onConnectivityChanged -= connectivityState.OnConnectivityChanged;
			};

			// Only a regained connection moves on; going offline again leaves the machine waiting
			// here.
			connectivityState.OnConnectivityChanged = (connectivity) =>
			{
				if(connectivity)
				{
					fsm.CurrentState = authenticationState;
				}
			};

			initializationState.Enter = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Enter initialization state");

				// Continues only after an authentication connector has initialized; failures of
				// other connectors are just logged by BeginConnectors.
				BeginConnectors(() =>
				{
					Peldevio.Utility.Log.Message("RemotingManager: Initialized connectors, begin authentication");

					try
					{
						// The first authentication connector in list order supplies the service.
						// Once it is assigned, IsInitialized is true and the next authentication
						// Enter performs instead of redirecting.
						authentication = this.Connectors<IAuthenticationConnector>().First().Authentication;
						authentication.UserIdentity = UserIdentity;

						foreach(var connector in this.Connectors<IAnalyticsConnector>())
						{
							analytics.AddAnalyticsService(connector.Analytics);
						}

						onUserModelChanged.AddListener(analytics.OnUserModelChanged);

						UserIdentity.OnUserIdentityChanged += (identity, password) => { onUserIdentityChanged.Invoke(identity); };

						// Uses the identity's own IsRegistered flag, so Authenticator signs a
						// registered identity in and otherwise registers it if it has an email or
						// authenticates it by Uid.
						authenticationState.Perform = Authenticator(UserIdentity.Identity, UserIdentity.Password, UserIdentity.Identity.IsRegistered);
						onUserIdentityChanged.Invoke(UserIdentity.Identity);
						fsm.CurrentState = authenticationState;
					}
					catch(Exception exception)
					{
						Peldevio.Utility.Log.Error("Initialization failed on error: " + exception);
						fsm.CurrentState = failureState;
					}
				}, initializationState.Fail);
			};

			initializationState.Exit = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Exit initialization state");
			};

			// A connector failure while offline returns to waiting for connectivity, and
			// initialization is attempted again once a connection returns; a failure while online
			// is final.
			initializationState.Fail = (exception) =>
			{
				Peldevio.Utility.Log.Error("RemotingManager: " + "Analytics initialization failed: " + exception);

				if (!Connectivity.HasConnectivity)
				{
                    fsm.CurrentState = connectivityState;
                } 
				else
				{
                    fsm.CurrentState = failureState;
                }
            };

			authenticationState.Enter = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Enter authentication state");

				if(IsInitialized)
				{
					// Subscribed here and removed in Exit, so the subscription is held only while
					// this state is current.
					foreach(var connector in this.Connectors<IProfileStorageConnector>())
					{
						connector.ProfileStorage.OnUserModelChanged += OnUserProfileChanged;
					}

					// A pending credential action from Register, SignIn, SignOut or an identity
					// change is reused; one is built from the stored identity only when none is
					// set.
					if(authenticationState.Perform == null)
						authenticationState.Perform = Authenticator(UserIdentity.Identity, UserIdentity.Password, UserIdentity.Identity.IsRegistered);

					authenticationState.Perform();
				}

				else
				{
					fsm.CurrentState = initializationState;
				}
			};

			authenticationState.Exit = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Exit authentication state");

				if(IsInitialized)
				{
					foreach (var connector in this.Connectors<IProfileStorageConnector>())
					{
						connector.ProfileStorage.OnUserModelChanged -= OnUserProfileChanged;
					}
				}
			};

			authenticationState.Fail = (exception) =>
			{
				Peldevio.Utility.Log.Error("RemotingManager: " + "Analytics authentication failed: " + exception);

				if (!Connectivity.HasConnectivity)
				{
                    fsm.CurrentState = connectivityState;
                } 
				else
				{
					// Error codes in this set, found on a FirebaseException inside the aggregate,
					// count as lost connectivity and send the machine back to waiting instead of
					// to failure.
					var Kii_NetworkError = 19;

					var nestedNetworkErrorCodes = new HashSet<int>();
					nestedNetworkErrorCodes.Add(Kii_NetworkError);

					// Only direct inner exceptions are checked, and the first matching code
					// returns at once.
					foreach (var innerException in exception.InnerExceptions)
					{
                        var firebaseException = innerException as Firebase.FirebaseException;

						if (firebaseException == null) { continue; }

						if(nestedNetworkErrorCodes.Contains(firebaseException.ErrorCode))
						{
							fsm.CurrentState = connectivityState;

							return;
						}
					}

					fsm.CurrentState = failureState;
				}
            };

			operatingState.Enter = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Enter operating state");
				UserIdentity.OnUserIdentityChanged += operatingState.OnUserIdentityChanged;

				foreach(var connector in this.Connectors<IProfileStorageConnector>())
				{
					connector.ProfileStorage.OnUserModelChanged += OnUserProfileChanged;
				}

				// currentUser is set by the attach callback before operating is entered. If the
				// identity connector no longer matches the signed-in user, authentication runs
				// again.
				if(!UserIdentity.Identity.Equals(CurrentUser.Identity))
				{
					fsm.CurrentState = authenticationState;
				}
			};

			operatingState.Exit = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Exit operating state");
				UserIdentity.OnUserIdentityChanged -= operatingState.OnUserIdentityChanged;

				foreach (var connector in this.Connectors<IProfileStorageConnector>())
				{
					connector.ProfileStorage.OnUserModelChanged -= OnUserProfileChanged;
				}
			};

			// Any identity change reported while operating re-authenticates with the new identity
			// and password.
			operatingState.OnUserIdentityChanged += (identity, password) =>
			{
				authenticationState.Perform = Authenticator(identity, password, identity.IsRegistered);
				fsm.CurrentState = authenticationState;
			};

			failureState.Enter = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Enter failure state");

				// Analytics services are added only during initialization, so the failure view is
				// skipped when the machine failed before that point.
				if (IsInitialized)
				{
					Analytics.View("failure", "main_section");
				}
			};

			failureState.Exit = () =>
			{
				Peldevio.Utility.Log.Message("RemotingManager: Exit failure state");
			};

			// Entering launch starts a chain of nested transitions that ends in operating, waiting
			// or failure.
			fsm.CurrentState = launchState;
		}

		/// <summary>
		/// Initializes every connector in the list through ConnectorInitializer. onComplete runs
		/// only if at least one authentication connector initialized, and onError is reported only
		/// for a failing authentication connector.
		/// </summary>
		private void BeginConnectors(Action onComplete, ErrorCallback onError, int i = 0)
		{
			var hasAuthenticationConnector = false;

			ConnectorInitializer.Initialize(this.Connectors<IConnector>(),
				() =>
				{
					if (hasAuthenticationConnector && onComplete != null)
					{
						onComplete();
					}
				},
				(IConnector initializedConnector) =>
				{
					if (initializedConnector is IAuthenticationConnector)
					{
						hasAuthenticationConnector = true;
					}
				},
				(IConnector failedConnector, AggregateException exception) =>
				{
					// The failed connector is cast to MonoBehaviour to read its name, since every
					// entry of the list is a MonoBehaviour.
					Peldevio.Utility.Log.Error("Failed initializing " + (failedConnector as MonoBehaviour).gameObject.name + " due to: " + exception.InnerException);

					if (failedConnector is IAuthenticationConnector && onError != null)
					{
						onError(exception);
					}
				});
		}

		/// <summary>
		/// The event is tracked before the state check, so it is recorded even when the call then
		/// throws.
		/// </summary>
		public static void Register(string email, string password)
		{
			Analytics.Track("register", "email", email);
			Instance.RegisterInternal(email, password);
		}

		public static void SignIn(string email, string password)
		{
			Analytics.Track("sign_in", "email", email);
			Instance.SignInInternal(email, password);
		}

		public static void SignOut()
		{
			// Reads the current user's email, so a user must already be set.
			Analytics.Track("sign_out", "email", CurrentUser.Identity.Email);
			Instance.SignOutInternal();
		}

		private void RegisterInternal(string email, string password)
		{
			// Credentials can change only while operating; the new action replaces any pending
			// one, and leaving operating removes operating's handlers.
			if (CurrentState != State.Operating) { throw new Exception("Authentication services unavailable"); }

			// Passing false with an email sends Authenticator to registration.
			authenticationState.Perform = Authenticator(new UserIdentity { Email = email }, password, false);
			fsm.CurrentState = authenticationState;
		}

		private void SignInInternal(string email, string password)
		{
			if (CurrentState != State.Operating) { throw new Exception("Authentication services unavailable"); }

			authenticationState.Perform = Authenticator(new UserIdentity { Email = email }, password, true);
			fsm.CurrentState = authenticationState;
		}

		private void SignOutInternal()
		{
			if (CurrentState != State.Operating) { throw new Exception("Authentication services unavailable"); }

			// A null identity sends Authenticator to sign-out.
			authenticationState.Perform = Authenticator(null, null);
			fsm.CurrentState = authenticationState;
		}

		private Action Authenticator(IUserIdentity identity, string password, bool isRegistered = false)
		{
			var hasEmail = identity != null && !String.IsNullOrEmpty(identity.Email);

			return () =>
			{
				Action onComplete = () =>
				{
                    // The model is built from the identity connector's current identity, not from
                    // the identity passed in.
                    var user = userModelFactory.CreateUserModel(UserIdentity.Identity);

					foreach (var connector in this.Connectors<IProfileStorageConnector>())
					{
						// Each profile storage that finishes attaching sets the current user and
						// enters operating, so with several storages the transition runs once per
						// storage.
						connector.ProfileStorage.AttachUserProfile(user,
							() =>
							{
								currentUser = user;
								fsm.CurrentState = operatingState;
							},
							authenticationState.Fail);
					}
				};

				ErrorCallback onError = (exception) =>
				{
					if(authenticationState.Fail != null)
					{
						authenticationState.Fail(exception);
					}
				};

				// Every storage is detached before the credential call, and a user is attached
				// again only in onComplete.
				foreach (var connector in this.Connectors<IProfileStorageConnector>())
				{
					connector.ProfileStorage.DetachUserProfile();
				}

				if (identity == null)
				{
					authentication.SignOut(onComplete, onError);
				}
			
				else if (isRegistered)
				{
					authentication.SignInWithEmailAndPassword(identity.Email, password, onComplete, onError);
				}

				else if(hasEmail)
				{
					authentication.RegisterWithEmailAndPassword(identity.Email, password, onComplete, onError);
				}

				else
				{
					authentication.Authenticate(identity.Uid, onComplete, onError);
				}
			};
		}

		/// <summary>
		/// Lazily filters the list by runtime type and keeps list order; each enumeration scans the
		/// list again.
		/// </summary>
		private IEnumerable<T> Connectors<T>() where T : class
		{
			foreach (var behaviour in remotingServices)
			{
				if (typeof(T).IsAssignableFrom(behaviour.GetType()))
				{
					yield return behaviour as T;
				}
			}
		}

		private void OnConnectorUserIdentityChanged(IUserIdentity identity)
		{
			try
			{
				onUserIdentityChanged.Invoke(identity);
			}
			catch(Exception exception)
			{
				Debug.LogError(exception);
			}
		}

		private void OnUserProfileChanged(IUserModel user)
		{
			try
			{
				onUserModelChanged.Invoke(user);
			}
			catch(Exception exception)
			{
				Debug.LogError(exception);
			}
		}

		[Serializable]
		public enum State
		{
			Uninitialized,
			Started,
			WaitingConnectivity,
			Initializing,
			Authenticating,
			Operating,
			Error,
		}

		/// <summary>
		/// The setter runs the old state's Exit, then the new state's Enter, then calls
		/// OnStateChanged with whatever state is current afterwards. A transition made inside Enter
		/// nests, so the outer call reports the final state too and listeners can see it twice.
		/// Setting the same state again still runs Exit and Enter.
		/// </summary>
		private class StateMachine
		{
			/// <summary>
			/// Holds the callbacks for one state. The setter null-checks Enter and Exit, while the
			/// other members are read only by the states that assign them.
			/// </summary>
			public class State
			{
				public RemotingManager.State RemotingState { get; set; }
				public Action Enter { get; set; }
				public Action Exit { get; set; }
				public Action Perform { get; set; }
				public ErrorCallback Fail { get; set; }
				public Action<bool> OnConnectivityChanged { get; set; }
				public Action<IUserIdentity, string> OnUserIdentityChanged { get; set; }
			}

			private State state;

			public State CurrentState
			{
				get
				{
					return state;
				}

				set
				{
					if (state != null && state.Exit != null)
					{
						state.Exit();
					}

					state = value;

					if (state != null && state.Enter != null)
					{
						state.Enter();
					}

					if (OnStateChanged != null)
					{
						OnStateChanged(state);
					}
				}
			}

			public Action<State> OnStateChanged;
		}
	}
}
