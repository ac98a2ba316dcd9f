/*
 * Base activity that raises callbacks around performing it and around entering or leaving the
 * active state, and records results into a history obtained from its HistoryManager. Equality and
 * hashing use the runtime type plus Key, so two instances of the same class with the same key
 * compare equal. Assigning a non-null Result pushes it onto the history. Complete raises
 * OnDidPerformActivity and then clears Result without pushing anything.
 */
using System;

namespace Peldevio {
    public class BasicActivity<R> : IActivity,
            IEquatable<IActivity>
            where R : class, IActivityResult {

        public Action<IActivity> OnWillPerformActivity { get; set; }
        public Action<IActivity> OnDidPerformActivity { get; set; }

        public Action<IActivity> OnEnterActivity { get; set; }
        public Action<IActivity> OnExitActivity { get; set; }

        public virtual string Title { get; set; }
        public virtual string Description { get; set; }
        public virtual string Key { get; set; }

        private bool isActive = false;
        public virtual bool IsActive {
            get {
                return isActive;
            }
            set {
                if (value != isActive) {
                    // Exit fires while IsActive still reads true, and enter fires after it reads
                    // true; setting the current value again fires neither.
                    if (isActive &&OnExitActivity != null) {
                        OnExitActivity(this);
                    }
                    isActive = value;
                    if (isActive && OnEnterActivity != null) {
                        OnEnterActivity(this);
                    }
                }
            }
        }
        private IActivityResult result = null;
        public virtual IActivityResult Result {
            get {
                return result;
            }
            set {
                result = value;
                // A non-null result needs HistoryManager to be set beforehand, because
                // MutableHistory stays null until one is available.
                if (result != null) {
                    MutableHistory.Push(result as R);
                }
            }
        }
        private IMutableActivityResultHistory mutableHistory = null;
        public virtual System.Collections.Generic.IEnumerable<IActivityResult> History {
            get {
                return MutableHistory;
            }
        }

        public virtual IActivityResultHistoryManager HistoryManager { get; set; }
        private IMutableActivityResultHistory MutableHistory {
            get {
                // The history is fetched once and kept, so a HistoryManager assigned later does
                // not change it.
                if (mutableHistory == null && HistoryManager != null) {
                    mutableHistory = HistoryManager.HistoryForActivity(this);
                }
                return mutableHistory;
            }
        }

        public virtual void Perform() {
            if (OnWillPerformActivity != null) {
                OnWillPerformActivity(this);
            }
        }

        public virtual void Complete() {
            if (OnDidPerformActivity != null) {
                OnDidPerformActivity(this);
            }
            // Clearing happens after the callback, so OnDidPerformActivity handlers can still read
            // the last result.
            Result = null;
        }

        public override string ToString() {
            return string.Format("[BasicActivity: Title={0}, Description={1}, Key={2}]", Title, Description, Key);
        }

        public virtual bool Equals(IActivity rhs) {
            return rhs == null ? false : GetType() == rhs.GetType() && Key.Equals(rhs.Key);
        }

        public override bool Equals(object rhs) {
            return rhs == null ? false : rhs.GetType() == this.GetType() && this.Key.Equals((rhs as IActivity).Key);
        }

        public override int GetHashCode() {
            // Built from the same type and key that Equals compares, so equal activities hash
            // alike.
            return (GetType().ToString() + this.Key).GetHashCode();
        }

        public static bool operator ==(BasicActivity<R> lhs, BasicActivity<R> rhs) {
            // Two nulls are equal, and a null left side equals only a null right side.
            return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs);
        }

        public static bool operator !=(BasicActivity<R> lhs, BasicActivity<R> rhs) {
            return ReferenceEquals(lhs, null) ? !ReferenceEquals(rhs, null) : !lhs.Equals(rhs);
        }
    }
}
