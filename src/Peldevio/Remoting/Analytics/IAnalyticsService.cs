using System.Collections.Generic;
using Peldevio.Monetization.Internal;
using Peldevio.Remoting.User;

namespace Peldevio.Remoting.Analytics
{
	public interface IAnalyticsService : IUserModelListener
	{
		void LogEvent(string name, Dictionary<string, object> parameters = null);

		void LogPurchase(IPurchase purchase);

		void View(string name, string type);

		void Set(string name, object value);
	}
}
