using System;

namespace Peldevio.Remoting
{
	public delegate void ErrorCallback(AggregateException exception);
}
