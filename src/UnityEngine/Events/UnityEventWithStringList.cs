using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEventWithStringList : UnityEvent<IList<string>> {} //to make sure Unity can use it
}
