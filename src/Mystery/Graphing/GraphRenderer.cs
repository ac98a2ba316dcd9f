/*
 * Hands the base renderer whatever GraphConsole is assigned in the Inspector.
 */
using UnityEngine;

namespace Mystery.Graphing
{
	public class GraphRenderer : IGraphConsoleRenderer 
	{
		public GraphConsole GraphConsole;

		protected override IGraphConsole LoadGraph()
		{
			return GraphConsole;
		}
	}
}
