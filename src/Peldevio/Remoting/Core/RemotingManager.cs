/*
 * Drives the app's connection to its remote services through a small state machine: wait for
 * connectivity, initialize the connectors in sequence, authenticate, then operate, with an error
 * state for failures. Start registers the single instance. Begin rebuilds the states and enters
 * the launch state, whose Enter immediately moves on. Each state's Enter and Exit subscribe and
 * unsubscribe the handlers it needs, and failures route back to waiting for connectivity or to the
 * error state. Register, SignIn and SignOut work only while Operating; they replace the pending
 * authentication action and re-enter authentication.
 */
using Peldevio.Remoting.Analytics;
using Peldevio.Remoting.Authentication;
using Peldevio.Remoting.Core;
using Peldevio.Remoting.User;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Peldevio.Remoting.Core
{
    public sealed class RemotingManager : BasicBehaviour
    {
        #region State

        [System.Serializable]
        public enum State
        {
            WaitingConnectivity,
            Initializing,
            Authenticating,
            Operating,
            Error
        }

        /// <summary>
        /// Holds the current state. A state is a bag of optional callbacks, and the machine itself
        /// only calls Enter, Exit and OnStateChanged.
        /// </summary>
        private class StateMachine
        {
            public class State
            {
                public Remoting.Core.RemotingManager.State RemotingState { get; set; }
                public Action Enter { get; set; }
                public Action Exit { get; set; }
                public Action Perform { get; set; }
                public ErrorCallback Fail { get; set; }
                public Action<bool> OnConnectivityChanged { get; set; }
                public Action<IUserIdentity> OnUserIdentityChanged { get; set; }
            }

            private State state;
            public State CurrentState
            {
                get => state;
                // Exits the old state, stores the new one, enters it, then notifies. An Enter that
                // assigns CurrentState nests a full transition, and each outer notification reads
                // the field afterwards. For example, launch going to authentication, which goes on
                // to initialization, makes listeners see Initializing three times (when the
                // connector callbacks arrive later) and never the authentication step.
                set
                {
                    if (state != null && state.Exit != null)
                        state.Exit();
                        
                    state = value;
                    
                    if (state != null && state.Enter != null)
                        state.Enter();
                        
                    if (OnStateChanged != null)
                        OnStateChanged(state);
                }
            }

            public Action<State> OnStateChanged;
        }

        #endregion State

        [Serializable]
        public class UnityEventWithUserIdentity : UnityEvent<IUserIdentity>
        {

        }

        [Serializable]
        public class UnityEventWithUserModel : UnityEvent<IUserModel>
        {

        }

        [Serializable]
        public class UnityEventWithRemotingState : UnityEvent<State>
        {

        }

        [SerializeField]
        private List<MonoBehaviour> remotingServices;

        [SerializeField]
        private MonoBehaviour firebaseService;

        [SerializeField]
        private MonoBehaviour userIdentityService;

        [SerializeField]
        private MonoBehaviour appsFlyerService; //AppsFlyer

        [SerializeField]
        private UserModelFactory userModelFactory;

        private AnalyticsService analytics;
        private IAuthenticationService authentication;
        private IUserModel currentUser;

        /// <summary>
        /// Null before Start has run; otherwise it is the user stored when authentication last
        /// succeeded.
        /// </summary>
        public static IUserModel CurrentUser => Instance != null ? Instance.currentUser : null;

        /// <summary>
        /// Reports Initializing both before any instance exists and while the machine has no state.
        /// </summary>
        public static State CurrentState => (Instance != null && Instance.fsm.CurrentState != null) ? Instance.fsm.CurrentState.RemotingState : State.Initializing;

        /// <summary>
        /// These static accessors dereference the instance, so Start must already have run.
        /// </summary>
        public static IAnalytics Analytics => Instance.analytics;

        public UnityEventWithUserIdentity onUserIdentityChanged;

        public UnityEventWithUserModel onUserModelChanged;

        public UnityEventWithRemotingState onStateChanged;

        public static UnityEventWithUserIdentity OnUserIdentityChanged => Instance.onUserIdentityChanged;

        public static UnityEventWithUserModel OnUserModelChanged => Instance.onUserModelChanged;

        public static UnityEventWithRemotingState OnStateChanged => Instance.onStateChanged;

        private UserIdentityConnector UserIdentity => userIdentityService as UserIdentityConnector;

        private AppsFlyerConnector AppsFlyer => appsFlyerService as AppsFlyerConnector;

        private FirebaseConnector Firebase => firebaseService as FirebaseConnector;

        #region static

        private static RemotingManager instance;

        private static RemotingManager Instance => instance;

        private StateMachine fsm = new StateMachine();

        private StateMachine.State launchState;
        private StateMachine.State connectivityState;
        private StateMachine.State initializationState;
        private StateMachine.State authenticationState;
        private StateMachine.State operatingState;
        private StateMachine.State failureState;

        /// <summary>
        /// True once Firebase initialization has stored its authentication service; the
        /// authentication and failure states branch on it.
        /// </summary>
        private bool IsInitialized => authentication != null;

        /// <summary>
        /// Registration happens in Start, so the static API is unusable before this Start runs; a
        /// second manager throws here.
        /// </summary>
        private void Start()
        {
            if (instance != null)
            {
                throw new Exception("Attempt to instanciate multiple remoting managers");
            }

            analytics = new AnalyticsService();

            instance = this;
            // Listener exceptions are logged, so a faulty listener cannot abort a transition
            // midway.
            fsm.OnStateChanged += state =>
            {
                try
                {
                    OnStateChanged.Invoke(state != null ? state.RemotingState : State.Initializing);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            };
        }

        public static void Begin()
        {
            Instance.BeginInternal();
        }

        private void BeginInternal()
        {
            // Clearing the state first runs the old state's Exit, which removes its event
            // subscriptions before the state objects are replaced.
            fsm.CurrentState = null;

            launchState = new StateMachine.State
            {
                RemotingState = State.Initializing
            };
            connectivityState = new StateMachine.State
            {
                RemotingState = State.WaitingConnectivity
            };
            initializationState = new StateMachine.State
            {
                RemotingState = State.Initializing
            };
            authenticationState = new StateMachine.State
            {
                RemotingState = State.Authenticating
            };
            operatingState = new StateMachine.State
            {
                RemotingState = State.Operating
            };
            failureState = new StateMachine.State
            {
                RemotingState = State.Error
            };

            // With connectivity, launch goes to authentication, which redirects to initialization
            // until Firebase is ready; otherwise it waits in the connectivity state. Fail and
            // OnConnectivityChanged are assigned further down, and the lambdas read them only when
            // they run.
            launchState.Enter = () =>
            {
                Debug.Log("NI: RemotingManager: Enter launch state\n");

                if (Connectivity.HasConnectivity)
                {
                    fsm.CurrentState = authenticationState;
                    return;
                }
                fsm.CurrentState = connectivityState;
            };
            launchState.Exit = () =>
            {
                Debug.Log("NI: RemotingManager: Exit launch state\n");
            };

            connectivityState.Enter = () =>
            {
                Debug.Log("NI: RemotingManager: Enter connectivity state\n");

                // Subscribes the same delegate instance that Exit removes. The handler reacts only
                // to connectivity returning, never to losing it.
                Connectivity.onConnectivityChanged += connectivityState.OnConnectivityChanged;
            };
            connectivityState.Exit = () =>
            {
                Debug.Log("NI: RemotingManager: Exit connectivity state\n");

                Connectivity.onConnectivityChanged -= connectivityState.OnConnectivityChanged;
            };
            connectivityState.OnConnectivityChanged = (connectivity) =>
            {
                if (connectivity)
                {
                    fsm.CurrentState = authenticationState;
                }
            };

            initializationState.Enter = () =>
            {
                Debug.Log("NI: RemotingManager: Enter initialization state\n");

                // AppsFlyer, the identity connector and Firebase start strictly one after another,
                // each only after the previous success callback. Any of them failing calls
                // initializationState.Fail.
                AppsFlyer.Begin(() =>
                {
                    Debug.Log("RemotingManager: AppsFlyer initialized");

                    UserIdentity.Begin(() =>
                    {
                        Debug.Log("RemotingManager: Identity initialized");

                        Firebase.Begin(() =>
                        {
                            Debug.Log("RemotingManager: firebase initialized");

                            try
                            {
                                // Assigning authentication makes IsInitialized true. The
                                // authentication state needs this, or it would send the machine
                                // back here.
                                authentication = Firebase.Authentication;

                                analytics.AddAnalyticsService(Firebase.Analytics);

                                // Seeds the first authentication from the stored identity and
                                // password. IsRegistered chooses sign-in over registration or Uid
                                // authentication.
                                authenticationState.Perform = Authenticator(UserIdentity.Identity, UserIdentity.Password, UserIdentity.Identity.IsRegistered);

                                fsm.CurrentState = authenticationState;
                            }
                            catch (Exception e)
                            {
                                Debug.LogError("Initialization failed on error: " + e + "\n");
                                // Exceptions thrown here, including those from synchronously
                                // entering the authentication state, are wrapped so that Fail
                                // receives an AggregateException.
                                initializationState.Fail(new AggregateException(e));
                            }
                        },
                        initializationState.Fail);
                    },
                    initializationState.Fail);
                },
                initializationState.Fail);
            };
            initializationState.Exit = () =>
            {
                Debug.Log("NI: RemotingManager: Exit initialization state\n");
            };
            initializationState.Fail = (exception) =>
            {
                Debug.LogError("NI: RemotingManager: Analytics initialization failed: " + exception);

                // Without connectivity the machine waits and retries from the connectivity state.
                // With connectivity, the error state has no way out until Begin runs again.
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
                Debug.Log("NI: RemotingManager: Enter authentication state\n");

                // Before initialization, this state only forwards to initialization, which returns
                // here once Firebase is ready.
                if (IsInitialized)
                {
                    // Firebase identity and profile events are republished through the UnityEvents
                    // only while in this state; Exit removes the same handlers.
                    Firebase.Authentication.OnUserIdentityChanged += OnFirebaseUserIdentityChanged;
                    Firebase.ProfileStorage.OnUserModelChanged += OnFirebaseUserProfileChanged;

                    // Perform keeps its last value, so re-entering after a connectivity loss
                    // retries the most recent sign-in, registration or sign-out.
                    if (authenticationState.Perform == null)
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
                Debug.Log("NI: RemotingManager: Exit authentication state\n");

                // Mirrors Enter, so handlers are removed only if they were added.
                if (IsInitialized)
                {
                    Firebase.Authentication.OnUserIdentityChanged -= OnFirebaseUserIdentityChanged;
                    Firebase.ProfileStorage.OnUserModelChanged -= OnFirebaseUserProfileChanged;
                }
            };
            authenticationState.Fail = (exception) =>
            {
                Debug.LogError("NI: RemotingManager: Analytics authentication failed: " + exception);

                // A missing connection takes precedence over inspecting the error.
                if (!Connectivity.HasConnectivity)
                {
                    fsm.CurrentState = connectivityState;
                    return;
                }

                // Firebase errors carrying code 19 are also treated as loss of connectivity.
                // Errors wrapped by FirebaseConnector carry its own code and fall through to the
                // error state.
                HashSet<int> connectivityErrorCodes = new HashSet<int>
                {
                    19
                };

                foreach (Exception innerException in exception.InnerExceptions)
                {
                    if (innerException is global::Firebase.FirebaseException && connectivityErrorCodes.Contains((innerException as global::Firebase.FirebaseException).ErrorCode))
                    {
                        fsm.CurrentState = connectivityState;
                        return; //no need in further checks as we already know there's no connection
                    }
                }

                fsm.CurrentState = failureState;
            };

            operatingState.Enter = () =>
            {
                Debug.Log("NI: RemotingManager: Enter operating state\n");

                // While operating, identity changes from the identity connector trigger
                // re-authentication through operatingState.OnUserIdentityChanged.
                UserIdentity.OnUserIdentityChanged += operatingState.OnUserIdentityChanged;

                // Profile updates keep flowing to onUserModelChanged here. Authentication's Exit
                // has already removed its subscription, so only one is active.
                Firebase.ProfileStorage.OnUserModelChanged += OnFirebaseUserProfileChanged;

                // currentUser is set just before this transition, so CurrentUser is not null here.
                // A mismatch with the connector's identity sends the machine back to authenticate.
                if (!UserIdentity.Identity.Equals(CurrentUser.Identity))
                {
                    fsm.CurrentState = authenticationState;
                }

                Debug.Log("NI: RemotingManager: Enter operating state finished\n");
            };
            operatingState.Exit = () =>
            {
                Debug.Log("NI: RemotingManager: Exit operating state\n");

                UserIdentity.OnUserIdentityChanged -= operatingState.OnUserIdentityChanged;

                Firebase.ProfileStorage.OnUserModelChanged -= OnFirebaseUserProfileChanged;
            };

            // The delegate starts null, so this is its only handler. It rebuilds Perform from the
            // connector's current identity and password.
            operatingState.OnUserIdentityChanged += (identity) =>
            {
                authenticationState.Perform = Authenticator(UserIdentity.Identity, UserIdentity.Password, UserIdentity.Identity.IsRegistered);

                fsm.CurrentState = authenticationState;
            };

            failureState.Enter = () =>
            {
                Debug.Log("NI: RemotingManager: Enter failure state\n");

                // The failure view is tracked only once initialization got as far as storing the
                // authentication service.
                if (IsInitialized)
                {
                    Analytics.View("failure", "main_section");
                }
            };
            failureState.Exit = () =>
            {
                Debug.Log("NI: RemotingManager: Exit failure state\n");
            };

            // Entering launch resolves synchronously into either the connectivity path or the
            // authentication path.
            fsm.CurrentState = launchState;
        }

        /// <summary>
        /// Tracks the event before the state check, so a call made outside Operating is still
        /// tracked and then throws.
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

        /// <summary>
        /// Needs a current user, since its email is read for tracking.
        /// </summary>
        public static void SignOut()
        {
            Analytics.Track("sign_out", "email", CurrentUser.Identity.Email);

            Instance.SignOutInternal();
        }

        private void RegisterInternal(string email, string password)
        {
            // Each of these three calls requires the Operating state. They only swap in a new
            // Perform and re-enter authentication, and the Exit/Enter pair resubscribes the
            // Firebase handlers.
            if (CurrentState != State.Operating)
            {
                throw new Exception("Authentication services unavailable");
            }

            // isRegistered false with an email selects RegisterWithEmailAndPassword in
            // Authenticator.
            authenticationState.Perform = Authenticator(new UserIdentity { Email = email }, password, false);

            fsm.CurrentState = authenticationState;
        }

        private void SignInInternal(string email, string password)
        {
            if (CurrentState != State.Operating)
            {
                throw new Exception("Authentication services unavailable");
            }

            // isRegistered true selects SignInWithEmailAndPassword in Authenticator.
            authenticationState.Perform = Authenticator(new UserIdentity { Email = email }, password, true);

            fsm.CurrentState = authenticationState;
        }

        private void SignOutInternal()
        {
            if (CurrentState != State.Operating)
            {
                throw new Exception("Authentication services unavailable");
            }

            // A null identity selects SignOut in Authenticator.
            authenticationState.Perform = Authenticator(null, null);

            fsm.CurrentState = authenticationState;
        }

        /// <summary>
        /// hasEmail is computed now, but the returned action does all its work when Perform runs.
        /// It can run again on each re-entry to authentication.
        /// </summary>
        private Action Authenticator(IUserIdentity identity, string password, bool isRegistered = false)
        {
            var hasEmail = identity != null && !String.IsNullOrEmpty(identity.Email);

            return () =>
            {
                // While the request is pending, identity changes from Firebase are passed to the
                // identity connector together with this password. Both outcomes unsubscribe this
                // handler.
                Action<IUserIdentity> identityChangeHandler = (IUserIdentity id) =>
                {
                    UserIdentity.OnUserAuthenticationChanged(id, password);
                };
                Firebase.Authentication.OnUserIdentityChanged += identityChangeHandler;

                System.Action success = () =>
                {
                    Firebase.Authentication.OnUserIdentityChanged -= identityChangeHandler;
                    // The user model is built from the identity connector's current identity, not
                    // from the identity argument.
                    IUserModel user = userModelFactory.CreateUserModel(UserIdentity.Identity);
                    // Operating is entered only after the profile attaches; attach errors go to
                    // authenticationState.Fail.
                    Firebase.ProfileStorage.AttachUserProfile(user, () =>
                    {
                        currentUser = user;
                        fsm.CurrentState = operatingState;
                    },
                     authenticationState.Fail);
                };
                ErrorCallback failure = (AggregateException exception) =>
                {
                    Firebase.Authentication.OnUserIdentityChanged -= identityChangeHandler;
                    if (authenticationState.Fail != null)
                        authenticationState.Fail(exception);
                };

                // Any attached profile is detached before each attempt, sign-out included.
                Firebase.ProfileStorage.DetachUserProfile();
                // Branch order matters: null signs out, isRegistered signs in without checking the
                // email, an email registers, and otherwise the Uid is used. For example, an
                // identity with an empty email and IsRegistered false reaches Authenticate.
                if (identity == null) //Do not authenticate
                {
                    authentication.SignOut(success, failure);
                }
                else if (isRegistered)
                {
                    authentication.SignInWithEmailAndPassword(identity.Email, password, success, failure);
                }
                else if (hasEmail)
                {
                    authentication.RegisterWithEmailAndPassword(identity.Email, password, success, failure);
                }
                else
                {
                    authentication.Authenticate(identity.Uid, success, failure);
                }
            };
        }

        #endregion static

        /// <summary>
        /// Exceptions from UnityEvent listeners are logged rather than thrown back into Firebase's
        /// event dispatch.
        /// </summary>
        public void OnFirebaseUserIdentityChanged(IUserIdentity identity)
        {
            Debug.Log("RemotingManager.OnFirebaseUserIdentityChanged (" + identity + ")\n");

            try
            {
                if (onUserIdentityChanged != null)
                    onUserIdentityChanged.Invoke(identity);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        public void OnFirebaseUserProfileChanged(IUserModel user)
        {
            Debug.Log("RemotingManager.OnFirebaseUserProfileChanged (" + user + ")\n");

            try
            {
                if (onUserModelChanged != null)
                    onUserModelChanged.Invoke(user);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Requires a started instance and forwards the call to the identity connector.
        /// </summary>
        public static void FlushPersistentData()
        {
            Instance.UserIdentity.FlushData();
        }
    }
}
