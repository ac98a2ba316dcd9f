/*
 * Keeps one result history for each pair of activity type and key, creates it on first request and
 * returns the same object after that. The manager's OnHistoryChanged is raised whenever any of
 * these histories changes. Types and KeysForType report only pairs whose history is not empty, so
 * asking for a history does not by itself make it show up there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldevio.Utility.Collections;

namespace Peldevio.Activity
{
	public class ActivityResultHistoryManager : IActivityResultHistoryManager
	{
		#region IActivityResultHistoryManager implementation

		public System.Action<IActivityResultHistory> OnHistoryChanged { get; set; }

		public IMutableActivityResultHistory HistoryForActivity(IActivity activity)
		{
			// The activity is filed under the type returned by UnifiedActivityTypes, not always
			// under its own runtime type.
			return HistoryForTypeAndKey(UnifiedActivityTypes.UnifiedTypeForActivity(activity), activity.Key);
		}

		public IEnumerable<string> Keys<T>() where T : IActivity
		{
			return KeysForType(typeof(T));
		}

		public IEnumerable<Type> Types
		{
			get
			{
				// The break yields each type at most once, and only when at least one of its
				// histories is not empty.
				foreach(var type in lookup.Keys) {
					foreach(var kvp in lookup[type]) {
						if(!kvp.Value.IsEmpty()) {
							yield return type;
							break;
						}
					}
				}
			}
		}

		public IEnumerable<string> KeysForType(Type type)
		{
			if(lookup.ContainsKey(type)) {
				foreach(var kvp in lookup[type]) {
					if(!kvp.Value.IsEmpty()) {
						yield return kvp.Key;
					}
				}
			}
		}

		#endregion

		private class Lookup : Dictionary<Type, Dictionary<string, MutableActivityResultHistory>>
		{
		}

		private Lookup lookup = new Lookup();

		public MutableActivityResultHistory HistoryForTypeAndKey(Type type, string key)
		{
			// Both dictionary levels are filled in on demand, so this never returns null and
			// repeated calls return the same history.
			if(!lookup.ContainsKey(type)) {
				lookup[type] = new Dictionary<string, MutableActivityResultHistory>();
			}
			if(!lookup[type].ContainsKey(key)) {
				lookup[type][key] = InitializeHistoryForTypeAndKey(type, key);
			}
			return lookup[type][key];
		}

		private MutableActivityResultHistory InitializeHistoryForTypeAndKey(Type type, string key)
		{
			var history = new MutableActivityResultHistory();
			// The handler reports the captured history, which is the same object Push passes to
			// OnChanged.
			history.OnChanged += (h) =>
			{
				if(OnHistoryChanged != null) {
					OnHistoryChanged(history);
				}
			};
			return history;
		}
	}
}
