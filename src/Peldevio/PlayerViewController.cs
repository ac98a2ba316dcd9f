/*
 * A view controller that declares nothing beyond its View base.
 */
using UnityEngine;
using UnityEngine.UI;
using Kii;
using Peldevio.UI;
using DG.Tweening;
using Peldevio.Remoting.Analytics;
using Peldevio.Remoting.Persistence;

namespace Peldevio {
    public class PlayerViewController : View {
    }
}
