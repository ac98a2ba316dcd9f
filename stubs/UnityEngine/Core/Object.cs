// Stand-in for the Unity engine: the base of engine objects (identity, destroyed state, destroy, instantiate, find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61 }

	public class Object
	{
		static int nextId;
		readonly int id = System.Threading.Interlocked.Increment(ref nextId);
		string objName = "";
		internal bool destroyed;

		public virtual string name { get => objName; set => objName = value; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => id;
		public override int GetHashCode() => id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static implicit operator bool(Object o) => IsAlive(o);
		public static bool operator ==(Object a, Object b)
		{
			bool aa = IsAlive(a), ba = IsAlive(b);
			if (!aa || !ba) return aa == ba;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			Host.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsAlive(obj)) Host.DestroyNow(obj);
		}
		public static void DestroyObject(Object obj) => Destroy(obj);
		public static void DestroyObject(Object obj, float t) => Destroy(obj, t);

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
		}

		internal virtual void OnDestroyed() { destroyed = true; }

		public static Object Instantiate(Object original) => Clone(original, null, false, null);
		public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, (position, rotation));
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, (position, rotation));
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, (position, rotation));
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, (position, rotation));

		static Object Clone(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? place)
		{
			if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				var map0 = new Dictionary<Object, Object> { [original] = copy };
				ObjectCopier.CopyFields(original, copy, map0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject clone = GameObject.CloneTree(srcGo, map);
			clone.name = srcGo.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component c) ObjectCopier.CopyFields(c, pair.Value, map);
			Transform t = clone.transform;
			if (parent != null) t.SetParentQuiet(parent, worldStays);
			if (place.HasValue) { t.position = place.Value.Item1; t.rotation = place.Value.Item2; }
			Host.Activate(clone);
			return map.TryGetValue(original, out var result) ? result : clone;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) => Host.FindAll(type, false).ToArray();
	}

	static class ObjectCopier
	{
		internal static bool IsSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

		static readonly Type[] engineBases = { typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

		// The stand-ins' own state (UI, media) is what the engine would serialize, so a copy takes all of it.
		static bool IsCopied(FieldInfo f) =>
			f.DeclaringType.Assembly == typeof(Object).Assembly && Array.IndexOf(engineBases, f.DeclaringType) < 0
				? !f.IsStatic && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
				: IsSerialized(f);

		internal static IEnumerable<FieldInfo> Fields(Type t, bool copying = false)
		{
			for (; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (copying ? IsCopied(f) : IsSerialized(f)) yield return f;
		}

		internal static bool Serializable(Type t) =>
			t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
			(t.IsArray && t.GetArrayRank() == 1 && ElementSerializable(t.GetElementType())) ||
			(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && ElementSerializable(t.GetGenericArguments()[0])) ||
			(!t.IsAbstract && !t.IsInterface && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(decimal));
		static bool ElementSerializable(Type t) => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && Serializable(t);

		internal static object New(Type t) =>
			t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null ? null : Activator.CreateInstance(t, true);

		// As the engine's serializer does, serialized strings, arrays, lists and classes of a new script are never null.
		internal static void InitSerialized(object o, int depth = 0)
		{
			if (depth > 7) return;
			foreach (var f in Fields(o.GetType()))
			{
				Type t = f.FieldType;
				if (f.GetValue(o) != null || !Serializable(t) || typeof(Object).IsAssignableFrom(t) || t.IsValueType) continue;
				object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t);
				if (v == null) continue;
				f.SetValue(o, v);
				if (!(v is string) && !(v is IList)) InitSerialized(v, depth + 1);
			}
		}

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (var f in Fields(from.GetType(), true))
			{
				var v = CopyValue(f.GetValue(from), map);
				if (v != Keep) f.SetValue(to, v);
			}
		}

		// Other objects (caches, services) are not copied: the copy keeps its own.
		static readonly object Keep = new object();
		static object CopyItem(object v, Dictionary<Object, Object> map) { var c = CopyValue(v, map); return c == Keep ? v : c; }

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string _: return v;
				case Delegate _: return v;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum) return v;
			if (v is Array a)
			{
				var copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyItem(a.GetValue(i), map), i);
				return copy;
			}
			if (v is IList list && t.IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(t);
				foreach (var e in list) copy.Add(CopyItem(e, map));
				return copy;
			}
			if (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false))
			{
				object copy = t.IsValueType ? v : New(t);
				if (copy == null) return v;
				foreach (var f in Fields(t, true)) f.SetValue(copy, CopyItem(f.GetValue(v), map));
				return copy;
			}
			return Keep;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			ObjectCopier.InitSerialized(so);
			Messages.Send(so, "Awake");
			Messages.Send(so, "OnEnable");
			return so;
		}
	}
}
