// Stand-in for the Mystery.Graphing debug asset: graphs found by name and the bases of their renderers; nothing is drawn.
using System.Collections.Generic;
using Mystery.Graphing;
using UnityEngine;

namespace Mystery.Graphing
{
    public interface IGraphConsole
    {
        string Name { get; }
    }

    public class GraphConsole : MonoBehaviour, IGraphConsole
    {
        public string Name => name;

        void OnEnable() { DebugGraph.graphs.Add(this); }
        void OnDisable() { DebugGraph.graphs.Remove(this); }
    }

    public abstract class IGraphConsoleRenderer : MonoBehaviour
    {
        protected IGraphConsole Graph { get; private set; }

        protected abstract IGraphConsole LoadGraph();

        protected virtual void Update()
        {
            if (Graph == null) Graph = LoadGraph();
        }
    }

    public class ComponentMonitorBase : MonoBehaviour
    {
    }
}

public static class DebugGraph
{
    internal static readonly List<IGraphConsole> graphs = new List<IGraphConsole>();

    public static IEnumerable<IGraphConsole> GetGraphEnumerator() => graphs.ToArray();
}
