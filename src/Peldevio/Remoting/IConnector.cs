using System;
using System.Collections.Generic;

namespace Peldevio.Remoting
{
	public interface IConnector
	{
		IEnumerable<IConnector> Dependencies { get; }

		void Begin(Action onComplete, ErrorCallback onError);
	}
}
