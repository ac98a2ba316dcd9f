using System.Collections.Generic;
using Peldevio.Monetization.Internal;
using Peldevio.Remoting.User;

namespace Peldevio.Remoting.Analytics
{
	public interface IAnalytics : IUserModelListener
	{
		void Track(string name);

		void Track(string name, string key, object value);

		void Track(string name, Dictionary<string, object> parameters);

		void Track(IPurchase receipt);

		void View(string name, string type);

		void Set(string name, object value);

		void Reset();

		void AddAnalyticsService(IAnalyticsService service);
	}
}
