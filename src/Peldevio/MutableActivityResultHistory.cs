/*
 * Activity result history backed by a stack, so enumeration yields the newest result first. Each
 * Push, null results included, raises OnChanged after the push.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Peldevio {
    public class MutableActivityResultHistory : BasicObject, IMutableActivityResultHistory {
        Stack<IActivityResult> stack = new Stack<IActivityResult>();

        public Action<IActivityResultHistory> OnChanged {
            get;
            set;
        }

        public void Push(IActivityResult result) {
            // Example: pushing A and then B enumerates as B, A.
            stack.Push(result);
            if (OnChanged != null) {
                OnChanged(this);
            }
        }

        public IEnumerator<IActivityResult> GetEnumerator() {
            return stack.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return stack.GetEnumerator();
        }
    }
}
