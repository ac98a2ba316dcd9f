/*
 * An activity identified by its runtime type and Key, with hooks for activation and for
 * performing. IsActive raises the exit and enter callbacks, and Perform and Complete raise the
 * will and did callbacks. Assigning a non-null Result pushes it into the history that
 * HistoryManager provides, which is fetched once and kept.
 */
using System;
using System.Collections.Generic;

namespace Peldevio.Activity
{
	public class BasicActivity<R> : IActivity, IEquatable<IActivity> where R: class, IActivityResult
	{
		#region State
		
		public System.Action<IActivity> OnWillPerformActivity { get; set; }
		public System.Action<IActivity> OnDidPerformActivity { get; set; }
		public System.Action<IActivity> OnEnterActivity { get; set; }
		public System.Action<IActivity> OnExitActivity { get; set; }

		#endregion

		#region Identity

		public virtual string Title { get; set; }
		public virtual string Description { get; set; }
		public virtual string Key { get; set; }

		#endregion

		#region Activatable

		private bool isActive = false;
		
		public virtual bool IsActive
		{
			get
			{
				return isActive;
			}
			set
			{
				// Only real changes raise callbacks: true to false raises only OnExitActivity, and
				// false to true raises only OnEnterActivity.
				if(value != isActive) {
					
					// Exit current activity
					if(isActive && OnExitActivity != null) {
						OnExitActivity(this);
					}
					
					// Set/save new activity
					isActive = value;
					
					// Enter new activity
					if(isActive && OnEnterActivity != null) {
						OnEnterActivity(this);
					}
				}
			}
		}

		#endregion

		#region Performable

		private IActivityResult result = null;

		public virtual IActivityResult Result
		{
			get
			{
				return result;
			}
			set
			{
				result = value;
				
				// Save result
				if(result != null && MutableHistory != null) {
					// A result is pushed each time one is assigned. The as R cast means a result
					// of another type is pushed as null.
					MutableHistory.Push(result as R);
				}
			}
		}
		
		private IMutableActivityResultHistory mutableHistory = null;
		
		private IMutableActivityResultHistory MutableHistory
		{
			get
			{
				// The history is fetched once and kept; while HistoryManager is null it stays null
				// and is tried again on the next access.
				if(mutableHistory == null && HistoryManager != null) {
					mutableHistory = HistoryManager.HistoryForActivity(this);
				}
				return mutableHistory;
			}
		}
		
		public virtual IEnumerable<IActivityResult> History
		{
			get
			{
				// This is null when no HistoryManager has been set.
				return MutableHistory;
			}
		}
		
		public virtual IActivityResultHistoryManager HistoryManager { get; set; }		
		
		public virtual void Perform()
		{
			if(OnWillPerformActivity != null) {
				OnWillPerformActivity(this);
			}
		}
		
		public virtual void Complete()
		{
			if(OnDidPerformActivity != null) {
				OnDidPerformActivity(this);
			}
			// The did callback still sees the result; clearing it afterwards pushes nothing,
			// because the setter skips null.
			Result = null;
		}

		#endregion
		
		#region BasicObject
		
		public override string ToString()
		{
			return string.Format("[BasicActivity: Title={0}, Description={1}, Key={2}]", Title, Description, Key);
		}
		
		#endregion

		#region Equatable

		public virtual bool Equals(IActivity rhs)
		{
			// Two activities are equal when their runtime types match and their Keys are equal;
			// the title and description are ignored.
			return rhs != null && rhs.GetType() == GetType() && Key.Equals(rhs.Key);
		}
		
		public override bool Equals(object rhs)
		{
			return rhs != null && rhs.GetType() == GetType() && Key.Equals((rhs as IActivity).Key);
		}
		
		public override int GetHashCode()
		{
			// The hash combines the type name and Key, matching what Equals compares.
			return (GetType().ToString() + Key).GetHashCode();
		}
		
		public static bool operator == (BasicActivity<R> lhs, BasicActivity<R> rhs)
		{
			// A null on either side compares safely: two nulls are equal, and a null and an
			// instance are not.
			return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs);
		}
		
		public static bool operator != (BasicActivity<R> lhs, BasicActivity<R> rhs)
		{
			return ReferenceEquals(lhs, null) ? !ReferenceEquals(rhs, null) : !lhs.Equals(rhs);
		}

		#endregion
	}
}
