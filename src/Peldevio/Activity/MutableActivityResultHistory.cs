/*
 * Stores activity results in a stack and raises OnChanged after each push. Enumeration goes
 * through the stack, so the newest result comes first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Peldevio.Utility.Collections;

namespace Peldevio.Activity
{
	public class MutableActivityResultHistory : BasicObject, IMutableActivityResultHistory
	{
		#region IMutableActivityResultHistory implementation

		public System.Action<IActivityResultHistory> OnChanged { get; set; }

		public void Push(IActivityResult result)
		{
			stack.Push(result);
			// Listeners run after the push, so they already see the new result when they
			// enumerate.
			if(OnChanged != null) {
				OnChanged(this);
			}
		}
		
		#endregion
		
		#region IEnumerable implementation
		
		public IEnumerator<IActivityResult> GetEnumerator()
		{
			return stack.GetEnumerator();
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return stack.GetEnumerator();
		}
		
		#endregion

		#region IActivityResultHistory

		public MutableActivityResultHistory()
		{
		}

		#endregion

		#region IMutableActivityResultHistory

		private Stack<IActivityResult> stack = new Stack<IActivityResult>();

		#endregion
	}
}
