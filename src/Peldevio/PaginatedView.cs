using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Peldevio
{
    /// <summary> A paginated View UI object. </summary>
    public class PaginatedView : View
    {
    }
}
