using System;
using UnityEngine.Events;

namespace Peldevio {
  [Serializable]
  public class UnityEventWithView : UnityEvent<View> {}
}
