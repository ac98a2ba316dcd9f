/*
 * Base for persistent values limited to int, float, bool and string, which subclasses back with a
 * concrete store through abstract load and store hooks. Value is loaded lazily through Holder on
 * first read and then cached. A write updates the cache and calls the store hook for T's type only
 * when the value differs from the cache.
 */
using System;
using System.Collections.Generic;

namespace Peldevio.Persistence
{
	public abstract class PersistentValue<T> : IPersistentValue<T> where T : IComparable
	{
		private readonly string key;
		private Holder<T> holder;

		public PersistentValue(string key)
		{
			this.key = key;
		}

		public string Key
		{
			get
			{
				return key;
			}
		}

		public T Value
		{
			get
			{
				return Holder.value;
			}
			set
			{
				// A write is skipped when it equals the cached value. If nothing has been read or
				// written yet, the write always stores without loading first.
				if (holder == null || !EqualityComparer<T>.Default.Equals(value, holder.value))
				{
					if (holder == null)
					{
						holder = new Holder<T>(value);
					}
					else
					{
						holder.value = value;
					}
					// The store hook is chosen by T's TypeCode. For example, T of int gives Int32
					// and so StoreInt, while any type outside the four supported ones throws.
					var typecode = Type.GetTypeCode(typeof(T));
					switch (typecode)
					{
						case TypeCode.Int32:
							StoreInt((int)Convert.ChangeType(value, typeof(int)));
							break;
						case TypeCode.Single:
							StoreFloat((float)Convert.ChangeType(value, typeof(float)));
							break;
						case TypeCode.Boolean:
							StoreBool((bool)Convert.ChangeType(value, typeof(bool)));
							break;
						case TypeCode.String:
							StoreString((string)Convert.ChangeType(value, typeof(string)));
							break;
						default:
							throw new Exception("Unsupported type " + typeof(T));
					}
				}
			}
		}

		private Holder<T> Holder
		{
			get
			{
				if (holder == null)
				{
					var type_code = Type.GetTypeCode(typeof(T));
					switch (type_code)
					{
						case TypeCode.Int32:
							// In this branch T is int, so the as cast to Holder<T> succeeds; each
							// branch relies on the same match between TypeCode and T.
							holder = new Holder<int>(LoadInt()) as Holder<T>;
							break;
						case TypeCode.Single:
							holder = new Holder<float>(LoadFloat()) as Holder<T>;
							break;
						case TypeCode.Boolean:
							holder = new Holder<bool>(LoadBool()) as Holder<T>;
							break;
						case TypeCode.String:
							holder = new Holder<string>(LoadString()) as Holder<T>;
							break;
						default:
							throw new Exception("Unsupported type " + typeof(T));
					}
				}
				return holder;
			}
		}

		/// <summary>
		/// Asks the backing store on every call rather than using the cache, so a value that was
		/// only read as a default still counts as absent.
		/// </summary>
		public bool Exists
		{
			get { return ValueExists(); }
		}

		protected abstract void StoreInt(int value);
		protected abstract int LoadInt();

		protected abstract void StoreFloat(float value);
		protected abstract float LoadFloat();

		protected abstract void StoreBool(bool value);
		protected abstract bool LoadBool();

		protected abstract void StoreString(string value);
		protected abstract string LoadString();

		protected abstract bool ValueExists();
	}
}
