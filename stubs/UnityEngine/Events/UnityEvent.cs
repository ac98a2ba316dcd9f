// Stand-in for the Unity engine: events that call their listeners in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);


	[Serializable]
	public abstract class UnityEventBase
	{
		public abstract void RemoveAllListeners();
	}

	[Serializable]
	public abstract class UnityEventCore<TAction> : UnityEventBase where TAction : Delegate
	{
		[NonSerialized] readonly List<TAction> listeners = new List<TAction>();
		public void AddListener(TAction call) => listeners.Add(call);
		public void RemoveListener(TAction call) => listeners.Remove(call);
		public override void RemoveAllListeners() => listeners.Clear();
		protected void Each(Action<TAction> call) { foreach (var l in listeners.ToArray()) call(l); }
	}

	[Serializable]
	public class UnityEvent : UnityEventCore<UnityAction>
	{
		public void Invoke() => Each(l => l());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventCore<UnityAction<T0>>
	{
		public void Invoke(T0 arg0) => Each(l => l(arg0));
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventCore<UnityAction<T0, T1>>
	{
		public void Invoke(T0 arg0, T1 arg1) => Each(l => l(arg0, arg1));
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventCore<UnityAction<T0, T1, T2>>
	{
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Each(l => l(arg0, arg1, arg2));
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventCore<UnityAction<T0, T1, T2, T3>>
	{
		public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) => Each(l => l(arg0, arg1, arg2, arg3));
	}
}
