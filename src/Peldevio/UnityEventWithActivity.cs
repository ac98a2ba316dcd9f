using System;
using UnityEngine.Events;

namespace Peldevio {
  [Serializable]
  public class UnityEventWithActivity : UnityEvent<IActivity> {}
}
