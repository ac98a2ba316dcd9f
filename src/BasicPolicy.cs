/*
 * Abstract policy component over a BasicBehaviour controller type. It holds inspector-set begin
 * and end events and empty virtual hooks that subclasses can override.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class BasicPolicy <T> : BasicBehaviour where T : BasicBehaviour
{
	[SerializeField]
	private UnityEvent onBegin;

	[SerializeField]
	private UnityEvent onEnd;
	
	public virtual void Begin (T controller) {}
	public virtual void End (T controller) {}
	
	public virtual void Enter (T controller) {} 
	public virtual void Exit (T controller) {}
	public virtual void Execute (T controller) {}
}
