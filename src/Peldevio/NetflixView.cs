using UnityEngine;
using UnityEngine.UI;
using Peldevio.Remoting.Core;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace Peldevio
{
  public class NetflixView : View
  {
  }
}
