/*
 * Maps user-model properties to slash-separated storage paths and default values, writes property
 * changes to the profile storage service, and pushes stored values back into the properties. The
 * property-to-path map is shared across users. The path-to-property map is kept per user, so an
 * incoming storage value reaches the right model. Defaults are kept per path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Peldevio.Remoting.Persistence;
using Utility.Collections;

namespace Peldevio.Remoting.User
{
	public class UserProfileDelegate : BasicObject, IUserProfileDelegate
	{
		private Dictionary<IAssignable, string> propertyToPath = new Dictionary<IAssignable, string>();
		private Dictionary<IUserModel, Dictionary<string, IAssignable>> userToPathToProperty = new Dictionary<IUserModel, Dictionary<string, IAssignable>>();
		private Dictionary<string, object> pathToDefault = new Dictionary<string, object>();

		public IProfileStorageService StorageService { get; set; }

		public IEnumerable<string> ObservedProperties(IUserModel user)
		{
			// Returns every mapped path, whatever user is given.
			return new HashSet<string>(propertyToPath.Values);
		}

		public void AddPropertyMapping(IUserModel user, string path, IAssignable property, object defaultValue)
		{
			propertyToPath[property] = path;
			userToPathToProperty.GetOrDefault(user)[path] = property;
			pathToDefault[path] = defaultValue;
		}

		public void RemovePropertyMapping(IUserModel user, IAssignable property)
		{
			// Throws KeyNotFoundException if the property was never mapped. A user's map is
			// dropped once it has no paths left.
			var path = propertyToPath[property];
			propertyToPath.Remove(property);
			userToPathToProperty[user].Remove(path);

			if (userToPathToProperty[user].IsEmpty())
			{
				userToPathToProperty.Remove(user);
			}
		}

		/// <summary>
		/// Builds a flat path-to-value map. For example, with default 0 at general/useCount, stored
		/// data {general: {useCount: 5}} gives 5, and missing data gives 0.
		/// </summary>
		public Dictionary<string, object> FillMissingValues(Dictionary<string, object> oldDatabaseValues)
		{
			var result = new Dictionary<string, object>();

			foreach (var entry in pathToDefault)
			{
				var value = DeepAccess(oldDatabaseValues, entry.Key);
				result.Add(entry.Key, value == null ? entry.Value : value);
			}

			return result;
		}

		public void OnUserPropertyStorageChanged(IUserModel user, string path, object value)
		{
			Debug.Log("SetProfileProperty: " + path + " value: " + value + " type " + (value != null ? value.GetType().ToString() : "NULL") + "\n");

			// Null values are skipped, so an empty stored value leaves the property unchanged; the
			// user and path must already be mapped.
			if (value != null)
			{
				userToPathToProperty[user][path].Assign(value);
			}
		}

		public void SetUserProperty(IAssignable property, object value)
		{
			StorageService.UpdateUserProfile(propertyToPath[property], value, null, null);
		}

		public void AddUserProperty(IAssignable property, object value)
		{
			StorageService.IncrementUserProfile(propertyToPath[property], value, null, null);
		}

		private object DeepAccess(Dictionary<string, object> multidimensionalData, string key)
		{
			// Walks the nested dictionaries one path segment at a time. Reaching a non-dictionary
			// early returns that value: general/useCount on {general: 3} gives 3. A missing
			// segment gives null.
			var path = new List<string>(key.Split('/'));
			object data = multidimensionalData;

			foreach (var field in path)
			{
				var intermediaryData = data as Dictionary<string, object>;

				if (intermediaryData == null)
				{
					return data;
				}

				if (!intermediaryData.TryGetValue(field, out data))
				{
					return null;
				}
			}

			return data;
		}
	}
}
