using System;
using UnityEngine.Events;

namespace Peldevio {
  [Serializable]
  public class UnityEventWithProgressStep : UnityEvent<ProgressManager.IStep> {}
}
