/*
 * Typed profile value that keeps a local copy, raises OnChanged only when the value actually
 * changes, and reports writes to a property delegate. Set and Add update the local copy first and
 * then notify the delegate. Assign updates only the local copy and is the path storage uses to
 * push values in.
 */
using System;
using UnityEngine;

namespace Peldevio.Remoting.User
{
	public class UserProperty<T> : IAssignable where T : IEquatable<T>
	{
		public Action<T> OnChanged { get; set; }
		public IUserPropertyDelegate PropertyDelegate { get; set; }

        private T value;

		public T Get()
		{
			return value;
		}

		public void Set(T value)
		{
			Assign(value);
			PropertyDelegate.OnSetValue(this, value);
		}
	
		public void Add(T value)
		{
			AddInternal(value);
			PropertyDelegate.OnAddValue(this, value);
		}

		public void Assign(T value)
		{
			if (!Equals(this.value, value))
			{
				this.value = value;

				if (OnChanged != null)
				{
					OnChanged(this.value);
				}
			}
		}

		public void Assign(object value)
		{
			// value must not be null, since its runtime type is read first. For T = int, a long 5
			// fails the type match and the double, float and long checks, and Convert.ToInt32
			// gives 5. That result passes back through this overload, where its type now matches
			// T.
			if (typeof(T).IsAssignableFrom(value.GetType()))
			{
				Assign((T)value);
			}

			else if (typeof(T).IsAssignableFrom(typeof(double)))
			{
				Assign(Convert.ToDouble(value));
			}

			else if (typeof(T).IsAssignableFrom(typeof(float)))
			{
				Assign(Convert.ToSingle(value));
			}

			else if (typeof(T).IsAssignableFrom(typeof(long)))
			{
				Assign(Convert.ToInt64(value));
			}

			else if (typeof(T).IsAssignableFrom(typeof(int)))
			{
				Assign(Convert.ToInt32(value));
			}

			else if (typeof(T).IsAssignableFrom(typeof(bool)))
			{
				Assign(Convert.ToBoolean(value));
			}

			else
			{
				Debug.LogError("Can't assign value: " + value + " of type " + (value != null 
					? value.GetType().ToString() : "NULL") + " to " + typeof(T).ToString() + "\n");
			}
		}

		/// <summary>
		/// Adds by the argument's runtime type, concatenating strings or summing numbers. An int 3
		/// plus 4 becomes 7 and fires OnChanged, while adding 0 leaves the value unchanged and
		/// raises nothing. An unsupported type logs and throws before Add reaches the delegate.
		/// </summary>
		private void AddInternal(T value)
		{
			T oldValue = this.value;

			if (value is string)
			{
				this.value = (T)(object)((Convert.ToString(this.value) + Convert.ToString(value)));
			}

			else if (value is double)
			{
				this.value = (T)(object)(Convert.ToDouble(this.value) + Convert.ToDouble(value));
			}

			else if (value is float)
			{
				this.value = (T)(object)(Convert.ToSingle(this.value) + Convert.ToSingle(value));
			}

			else if (value is long)
			{
				this.value = (T)(object)(Convert.ToInt64(this.value) + Convert.ToInt64(value));
			}

			else if (value is int)
			{
				this.value = (T)(object)(Convert.ToInt32(this.value) + Convert.ToInt32(value));
			}

			else
			{
				Debug.LogError("Can't add values of type " + typeof(T).ToString() + "\n");

				throw new NotSupportedException("Can't add values of type " + typeof(T).ToString());
			}

			if (!Equals(oldValue) && OnChanged != null)
			{
				OnChanged(this.value);
			}
		}

		/// <summary>
		/// Compares the stored value with the argument and treats two nulls as equal.
		/// </summary>
		private bool Equals(T value)
		{
			return ReferenceEquals(this.value, value) || this.value != null && this.value.Equals(value);
		}
	}
}
