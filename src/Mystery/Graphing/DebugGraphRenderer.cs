/*
 * Hands the base renderer the first DebugGraph graph whose name equals GraphName, or null if none
 * matches.
 */
using UnityEngine;

namespace Mystery.Graphing
{
	public class DebugGraphRenderer : IGraphConsoleRenderer 
	{
		public string GraphName = typeof(double).Name;

		protected override IGraphConsole LoadGraph()
		{
			foreach(var gc in global::DebugGraph.GetGraphEnumerator())
			{
				if(gc.Name == GraphName)
				{
					return gc;
				}
			}

			return null;
		}
	}
}
