/*
 * Holds a native pointer in a HandleRef that names this wrapper as its owner, so the wrapper is
 * kept alive while the handle is passed to native calls. getCPtr returns a zero handle for a null
 * wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace mixpanel.detail
{
	public class SWIGTYPE_p_std__wstring
	{
		private HandleRef swigCPtr;

		internal SWIGTYPE_p_std__wstring(IntPtr cPtr, bool futureUse)
		{
			swigCPtr = new HandleRef(this, cPtr);
		}

		protected SWIGTYPE_p_std__wstring()
		{
			swigCPtr = new HandleRef(null, IntPtr.Zero);
		}

		internal static HandleRef getCPtr(SWIGTYPE_p_std__wstring obj)
		{
			if (obj == null)
			{
				return new HandleRef(null, IntPtr.Zero);
			}
			return obj.swigCPtr;
		}
	}
}
