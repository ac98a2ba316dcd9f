// Stand-in for the Unity engine: animators holding their parameters, and state machine behaviours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	// States have no clips here: a state that is played is entered and ends at once. The controller has one
	// behaviour of each type asked for.
	public class Animator : Behaviour
	{
		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		private readonly HashSet<string> triggers = new HashSet<string>();
		private readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

		public void SetBool(string name, bool value)
		{
			bools[name] = value;
		}

		public void SetTrigger(string name)
		{
			triggers.Add(name);
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			var info = new AnimatorStateInfo(stateName);
			int layerIndex = Math.Max(layer, 0);
			foreach (StateMachineBehaviour behaviour in behaviours.ToArray()) behaviour.OnStateEnter(this, info, layerIndex);
			foreach (StateMachineBehaviour behaviour in behaviours.ToArray()) behaviour.OnStateExit(this, info, layerIndex);
		}

		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			T behaviour = behaviours.OfType<T>().FirstOrDefault();
			if (behaviour == null) behaviours.Add(behaviour = (T)ScriptableObject.CreateInstance(typeof(T)));
			return behaviour;
		}

		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			return new[] { GetBehaviour<T>() };
		}
	}

	public struct AnimatorStateInfo
	{
		private readonly string name;

		internal AnimatorStateInfo(string name)
		{
			this.name = name;
		}

		public bool IsName(string name)
		{
			return this.name != null && (this.name == name || this.name.EndsWith("." + name));
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
