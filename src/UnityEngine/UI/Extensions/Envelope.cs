/*
 * Selects a UI gradient's direction and its Global or Local mode.
 */
using UnityEngine.UI.Extensions;

namespace UnityEngine.UI.Extensions
{
    public enum GradientDir
    {
        Vertical,
        Horizontal,
        DiagonalLeftToRight,
        DiagonalRightToLeft
    }

    public enum GradientMode
    {
        Global,
        Local
    }
}
