/*
 * Holds a single public appsFlyerId string field and has no other behaviour.
 */
using UnityEngine;

using Peldevio.Utility;

namespace Peldevio.Remoting.Analytics
{
	using static Peldevio.Utility.Extensions;
	
	public class AppsFlyerData : BasicObject
	{
		public string appsFlyerId;

		public AppsFlyerData()
		{
		}
	}
}
