/*
 * A view controller that adds no members to its View base.
 */
using DG.Tweening;
using Peldevio.Remoting.Analytics;
using Peldevio.Remoting.Authentication;
using Peldevio.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Peldevio {
    public class MainNavigationViewController : View {
    }
}
