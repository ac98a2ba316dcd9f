/*
 * Records a screen in the current-view history when it is shown. If a View component sits on the
 * same object, its appear and disappear events drive EnterView and ExitView; otherwise enabling
 * and disabling the object does. If remoting is not operating at Start, it waits for the state
 * change. It then reports the view once if the View is visible, or if the object is active when
 * there is no View, so a screen shown earlier is still recorded.
 */
#define UTILITY_LOG_ATTENTION
#define UTILITY_LOG_MESSAGE

namespace Peldevio.Remoting.Components
{
	using Analytics;
	using UnityEngine;

	public class ViewAnalytics : MonoBehaviour, IAnalyticsLoggableView
	{
		[SerializeField] private string viewName;
		private string viewType;

		private View view;

		public string Name { get { return viewName; } set { viewName = value; } }

		public string Type { get { return viewType; } }

		public View View { get { return view; } }

		private void Awake ()
		{
			view = GetComponent<View>();
			// With no View the type is the literal "MonoBehaviour"; otherwise it is the full
			// runtime type name of the View component, which may be a subclass.
			viewType = view != null ? view.GetType() + "" : "MonoBehaviour";
		}

		private void Start ()
		{
			if ( view != null )
			{
				view.onDidAppear.AddListener(EnterView);
			}

			if ( view != null )
			{
				view.onDidDisappear.AddListener(ExitView);
			}

			if ( RemotingManager.CurrentState != RemotingManager.State.Operating )
			{
				RemotingManager.OnStateChanged.AddListener(OnRemotingStateChanged);
			}
		}

		private void OnEnable ()
		{
			if ( view == null )
			{
				EnterView();
			}
		}

		private void OnDisable ()
		{
			if ( view == null )
			{
				ExitView();
			}
		}

		protected virtual void EnterView ()
		{
			CurrentViewTracker.SetCurrentForHistory(Name, Type, false);
		}

		protected virtual void ExitView ()
		{
			return;
		}

		private void OnDestroy ()
		{
			RemotingManager.OnStateChanged.RemoveListener(OnRemotingStateChanged);
		}

		private void OnRemotingStateChanged ( RemotingManager.State state )
		{
			if ( state == RemotingManager.State.Operating )
			{
				RemotingManager.OnStateChanged.RemoveListener(OnRemotingStateChanged);

				if ( view != null )
				{
					if ( view.Visible )
					{
						EnterView();
					}
				}
				else if ( gameObject.activeSelf )
				{
					EnterView();
				}
			}
		}
	}
}
