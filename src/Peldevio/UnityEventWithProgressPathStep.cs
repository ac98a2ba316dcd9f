using System;
using UnityEngine.Events;

namespace Peldevio {
  [Serializable]
  public class UnityEventWithProgressPathStep : UnityEvent<IProgressPathStep> {}
}
