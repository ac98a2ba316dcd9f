using Peldevio.Remoting.Analytics;

namespace Peldevio.Remoting
{
	public interface IAnalyticsConnector : IConnector
	{
		IAnalyticsService Analytics { get; }
	}
}
