/*
 * Starts a set of connectors in dependency order. Each connector begins only once all of its
 * Dependencies are Initialized. A failure marks every still-uninitialized connector that depends
 * on it, directly or transitively, as Failed. After each success or failure, completion is
 * checked: it holds once no connector is Uninitialized or Initializing. The constructor builds the
 * state map and the reverse dependency graph once, and all later callbacks read and update those
 * shared dictionaries.
 */
using System;
using System.Collections.Generic;

namespace Peldevio.Remoting.Utility
{
	public class ConnectorInitializer
	{
		private enum State
		{
			Uninitialized, Initializing, Initialized, Failed
		}
		
		private Dictionary<IConnector, State> connectorToState;
		private Dictionary<IConnector, List<IConnector>> connectorToDependants;

		/// <summary>
		/// Every connector is registered before any dependency edges are added, so the second pass
		/// can index any connector in the set. A dependency that is not in `connectors` throws
		/// KeyNotFoundException.
		/// </summary>
		private ConnectorInitializer(IEnumerable<IConnector> connectors)
		{
			this.connectorToState = new Dictionary<IConnector, State>();
			this.connectorToDependants = new Dictionary<IConnector, List<IConnector>>();

			foreach (var connector in connectors)
			{
				this.connectorToState[connector] = State.Uninitialized;
				this.connectorToDependants[connector] = new List<IConnector>();
			}

			foreach (var connector in connectors)
			{
				foreach (var dependency in connector.Dependencies)
				{
					this.connectorToDependants[dependency].Add(connector);
				}
			}
		}

		private bool IsComplete
		{
			get
			{
				foreach (var connector in connectorToState.Keys)
				{
					if (connectorToState[connector] != State.Initialized && connectorToState[connector] != State.Failed)
					{
						return false;
					}
				}

				return true;
			}
		}
		
		/// <summary>
		/// At first every state is Uninitialized, so only connectors with no dependencies are
		/// yielded. SatisfiedConnectors is lazy, so a connector that completes synchronously can
		/// make later items eligible during this same loop. The Uninitialized guard in
		/// BeginConnector stops any connector from being begun twice. onComplete runs only from
		/// these callbacks, so with an empty set it never fires.
		/// </summary>
		public static void Initialize(IEnumerable<IConnector> connectors, Action onComplete, Action<IConnector> onSuccess, Action<IConnector, AggregateException> onFailure)
		{
			var instance = new ConnectorInitializer(connectors);
			var satisfiedConnectors = instance.SatisfiedConnectors(connectors);

			foreach (var connector in satisfiedConnectors)
			{
				instance.BeginConnector(connector, successfulConnector =>
				{
					if (onSuccess != null) onSuccess(successfulConnector);

					if (instance.IsComplete && onComplete != null)
					{
						onComplete();
					}
				}, (failedConnector, exception) =>
				{
					if (onFailure != null) onFailure(failedConnector, exception);

					if (instance.IsComplete && onComplete != null)
					{
						onComplete();
					}
				});
			}
		}

		/// <summary>
		/// The state is set to Initialized before the dependants are scanned, so
		/// ShouldBeginConnector counts this connector as done. A dependant shared by several
		/// dependencies is started by whichever of them finishes last.
		/// </summary>
		private void BeginConnector(IConnector connector, Action<IConnector> onSuccess, Action<IConnector, AggregateException> onFailure)
		{
			if (connectorToState[connector] == State.Uninitialized)
			{
				connectorToState[connector] = State.Initializing;

				connector.Begin(() =>
				{
					// Success!
					connectorToState[connector] = State.Initialized;

					onSuccess(connector);

					var newlySatisfiedConnectors = SatisfiedConnectors(connectorToDependants[connector]);

					foreach (var newlySatisfiedConnector in newlySatisfiedConnectors)
					{
						BeginConnector(newlySatisfiedConnector, onSuccess, onFailure);
					}
				}, exception =>
				{
					// Failed, and so are the connectors that depend on it.
					connectorToState[connector] = State.Failed;

					onFailure(connector, exception);

					FailDependants(connector, exception, onFailure);
				});
			}
		}

		/// <summary>
		/// The walk recurses only through Uninitialized dependants. Connectors that are already
		/// Initializing keep running, and a dependant that is already Failed is not visited again.
		/// Every cascaded failure receives the original exception.
		/// </summary>
		private void FailDependants(IConnector connector, AggregateException exception, Action<IConnector, AggregateException> onFailure)
		{
			foreach (var dependant in connectorToDependants[connector])
			{
				if (connectorToState[dependant] == State.Uninitialized)
				{
					connectorToState[dependant] = State.Failed;

					onFailure(dependant, exception);

					FailDependants(dependant, exception, onFailure);
				}
			}
		}

		private IEnumerable<IConnector> SatisfiedConnectors(IEnumerable<IConnector> connectors)
		{
			foreach (var connector in connectors)
			{
				if (ShouldBeginConnector(connector))
				{
					yield return connector;
				}
			}
		}

		/// <summary>
		/// Returns true for a connector with no dependencies. Returns false while any dependency is
		/// Uninitialized, Initializing or Failed.
		/// </summary>
		private bool ShouldBeginConnector(IConnector connector)
		{
			foreach (var dependency in connector.Dependencies)
			{
				if (connectorToState[dependency] != State.Initialized)
				{
					return false;
				}
			}

			return true;
		}
	}
}
