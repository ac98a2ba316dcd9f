/*
 * Base for connector components: each subclass implements Begin, and Dependencies exposes the
 * connectors among the behaviours assigned in the inspector.
 */
namespace Peldevio.Remoting
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public abstract class BasicConnectorBehaviour : BasicBehaviour, IConnector
	{
		[SerializeField]
		private List<MonoBehaviour> dependencies;

		public IEnumerable<IConnector> Dependencies
		{
			get
			{
				// Evaluated lazily on every enumeration; null entries and behaviours that are not
				// connectors are skipped.
				foreach ( MonoBehaviour behaviour in dependencies )
				{
					if ( behaviour != null && behaviour is IConnector )
					{
						yield return behaviour as IConnector;
					}
				}
			}
		}

		public abstract void Begin ( Action onComplete, ErrorCallback onError );
	}
}
