/*
 * A minimal state machine whose states are bundles of optional Enter, Update and Exit delegates.
 * Assigning CurrentState makes the transition, and Update forwards to the current state.
 */
using UnityEngine;
using JetBrains.Annotations;

/// <summary>
/// State representation used by <c>FiniteStateMachine</c>.
/// </summary>
public class FiniteStateMachineState
{
	public delegate void Process();
	public delegate void Transition();
	public Transition Enter;
	public Process Update;
	public Transition Exit;
}

/// <summary>
/// A finite state machine.
/// </summary>
public class FiniteStateMachine<T> where T: FiniteStateMachineState
{
	/// <summary>
	/// A state currently represented
	/// </summary>
	private T state;

	/// <summary>
	/// The current state. Set this property to make state transition.
	/// </summary>
	[UsedImplicitly]
	public T CurrentState
	{
		get => state;
		set
		{
			// The old state's Exit runs before the new state's Enter. Either may be null.
			// Assigning the same state again runs both of them.
			state?.Exit?.Invoke();
			state = value;
			state?.Enter?.Invoke();
		}
	}

	/// <summary>
	/// Call <c>Update</c> method of the <c>currentState</c>.
	/// </summary>
	[UsedImplicitly]
	public void Update()
	{
		state?.Update?.Invoke();
	}
}
