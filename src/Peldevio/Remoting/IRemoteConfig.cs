using System;
using System.Collections.Generic;

namespace Peldevio.Remoting
{
	public interface IRemoteConfig
	{
		Action OnConfigChanged { get; set; }

		void SetDefaultConfig(Dictionary<string, object> config);

		string GetString(string key);

		ValueSource GetSource(string key);
	}
}
