/*
 * Makes ComponentMonitorBase usable as a concrete component, adding nothing.
 */
using UnityEngine;

namespace Mystery.Graphing
{
    public class ComponentMonitor : ComponentMonitorBase
    {
    }
}
