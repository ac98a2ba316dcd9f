using System;
using System.Collections.Generic;

namespace Peldevio.Utility
{
	public static class Algorithm
	{
		/// <summary>
		/// Visits start and everything reachable through children, depth first, each node once;
		/// a node whose visit returns false is not descended into.
		/// </summary>
		public static void DepthFirstSearch<T>(T start, Func<T, bool> visit, Func<T, IEnumerable<T>> children)
		{
			var visited = new HashSet<T>();
			var stack = new Stack<T>();
			stack.Push(start);

			while (stack.Count > 0)
			{
				var node = stack.Pop();

				if (!visited.Add(node) || !visit(node))
				{
					continue;
				}

				foreach (var child in children(node))
				{
					stack.Push(child);
				}
			}
		}
	}
}
