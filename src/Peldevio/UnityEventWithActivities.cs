using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Peldevio {
  [Serializable]
  public class UnityEventWithActivities : UnityEvent<IList<IActivity>> {}
}
