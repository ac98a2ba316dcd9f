using System.Collections.Generic;

namespace Peldevio.Remoting.Analytics
{
	public interface IAnalytics
	{
		void Track(string name);

		void Track(string name, string key, object value);

		void Track(string name, Dictionary<string, object> parameters);

		void View(string name, string type);

		void Set(string name, object value);
	}
}
