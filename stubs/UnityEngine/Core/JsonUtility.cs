// Stand-in for the Unity engine: JSON of serialized fields (public or [SerializeField]), enums as numbers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var sb = new StringBuilder();
			WriteObject(sb, obj, prettyPrint, 0);
			return sb.ToString();
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			// A class with no parameterless constructor is made without one (the app reads such classes back).
			object target = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
			return Fill(target, Parse(json));
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			Fill(objectToOverwrite, Parse(json));
		}

		static IEnumerable<FieldInfo> Fields(Type t) => ObjectCopier.Fields(t).GroupBy(f => f.DeclaringType).Reverse().SelectMany(g => g).Where(f => ObjectCopier.Serializable(f.FieldType));

		// Writing
		static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
		{
			sb.Append('{');
			bool first = true;
			foreach (var f in Fields(obj.GetType()))
			{
				if (!first) sb.Append(',');
				first = false;
				NewLine(sb, pretty, depth + 1);
				WriteString(sb, f.Name);
				sb.Append(pretty ? ": " : ":");
				WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
			}
			if (!first) NewLine(sb, pretty, depth);
			sb.Append('}');
		}
		static void NewLine(StringBuilder sb, bool pretty, int depth) { if (pretty) sb.Append('\n').Append(' ', depth * 4); }

		static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
		{
			if (t == typeof(string)) WriteString(sb, (string)v ?? "");
			else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
			else if (t.IsEnum) sb.Append(System.Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
			else if (t == typeof(float) || t == typeof(double))
			{
				string n = t == typeof(float) ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : ((double)v).ToString("R", CultureInfo.InvariantCulture);
				sb.Append(n).Append(n.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? ".0" : "");
			}
			else if (t == typeof(char)) sb.Append((int)(char)v);
			else if (t.IsPrimitive) sb.Append(System.Convert.ToString(v, CultureInfo.InvariantCulture));
			else if (typeof(Object).IsAssignableFrom(t)) sb.Append("{\"instanceID\":").Append(v is Object o && o ? o.GetInstanceID() : 0).Append('}');
			else if (t.IsArray || typeof(IList).IsAssignableFrom(t))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				sb.Append('[');
				bool first = true;
				foreach (var e in (IEnumerable)v ?? new object[0])
				{
					if (!first) sb.Append(',');
					first = false;
					NewLine(sb, pretty, depth + 1);
					WriteValue(sb, e, et, pretty, depth + 1);
				}
				if (!first) NewLine(sb, pretty, depth);
				sb.Append(']');
			}
			else if ((v = v ?? ObjectCopier.New(t)) == null || depth > 10) sb.Append("{}");
			else WriteObject(sb, v, pretty, depth);
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		// Reading
		sealed class Number { public string text; }

		static object Fill(object target, object parsed)
		{
			if (!(parsed is Dictionary<string, object> d)) throw new ArgumentException("JSON parse error: The document root must be an object.");
			foreach (var f in Fields(target.GetType()))
			{
				string key = d.ContainsKey(f.Name) ? f.Name : f.GetCustomAttributes<FormerlySerializedAsAttribute>().Select(a => a.oldName).FirstOrDefault(d.ContainsKey);
				if (key == null) continue;
				var (ok, value) = Convert(d[key], f.FieldType, f.GetValue(target));
				if (ok) f.SetValue(target, value);
			}
			return target;
		}

		static (bool, object) Convert(object v, Type t, object existing)
		{
			if (t == typeof(string)) return v is string s ? (true, s) : v is Number n ? (true, n.text) : v == null ? (true, null) : (false, null);
			if (t == typeof(bool)) return v is bool b ? (true, b) : (false, null);
			if (t.IsEnum)
			{
				if (v is Number n) return (true, Enum.ToObject(t, long.Parse(n.text, CultureInfo.InvariantCulture)));
				if (v is string s && Enum.IsDefined(t, s)) return (true, Enum.Parse(t, s));
				return (false, null);
			}
			if (t.IsPrimitive)
			{
				if (!(v is Number n)) return (false, null);
				if (t == typeof(float) || t == typeof(double))
					return (true, System.Convert.ChangeType(double.Parse(n.text, CultureInfo.InvariantCulture), t, CultureInfo.InvariantCulture));
				if (t == typeof(char)) return (true, (char)long.Parse(n.text, CultureInfo.InvariantCulture));
				object num = long.TryParse(n.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? (object)l
					: ulong.TryParse(n.text, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong u) ? (object)u : Math.Truncate(double.Parse(n.text, CultureInfo.InvariantCulture));
				try { return (true, System.Convert.ChangeType(num, t, CultureInfo.InvariantCulture)); }
				catch (OverflowException) { return (false, null); }
			}
			if (typeof(Object).IsAssignableFrom(t)) return (false, null);
			if (t.IsArray || typeof(IList).IsAssignableFrom(t))
			{
				if (!(v is List<object> items)) return (false, null);
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				IList list = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++)
				{
					var (ok, e) = Convert(items[i], et, null);
					if (!ok) e = et.IsValueType ? Activator.CreateInstance(et) : null;
					if (t.IsArray) list[i] = e; else list.Add(e);
				}
				return (true, list);
			}
			if (!(v is Dictionary<string, object>)) return (false, null);
			existing = existing ?? ObjectCopier.New(t);
			return existing == null ? (false, null) : (true, Fill(existing, v));
		}

		static object Parse(string json)
		{
			int i = 0;
			var value = ParseValue(json, ref i);
			SkipWs(json, ref i);
			if (i < json.Length) throw new ArgumentException("JSON parse error: The document root must not follow by other values.");
			return value;
		}

		static void SkipWs(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
		static Exception Error(string what) => new ArgumentException("JSON parse error: " + what);

		static object ParseValue(string s, ref int i)
		{
			SkipWs(s, ref i);
			if (i >= s.Length) throw Error("The document is empty.");
			char c = s[i];
			if (c == '{')
			{
				var d = new Dictionary<string, object>();
				i++;
				SkipWs(s, ref i);
				if (i < s.Length && s[i] == '}') { i++; return d; }
				while (true)
				{
					SkipWs(s, ref i);
					if (i >= s.Length || s[i] != '"') throw Error("Missing a name for object member.");
					string key = ParseString(s, ref i);
					SkipWs(s, ref i);
					if (i >= s.Length || s[i] != ':') throw Error("Missing a colon after a name of object member.");
					i++;
					d[key] = ParseValue(s, ref i);
					SkipWs(s, ref i);
					if (i < s.Length && s[i] == ',') { i++; continue; }
					if (i < s.Length && s[i] == '}') { i++; return d; }
					throw Error("Missing a comma or '}' after an object member.");
				}
			}
			if (c == '[')
			{
				var list = new List<object>();
				i++;
				SkipWs(s, ref i);
				if (i < s.Length && s[i] == ']') { i++; return list; }
				while (true)
				{
					list.Add(ParseValue(s, ref i));
					SkipWs(s, ref i);
					if (i < s.Length && s[i] == ',') { i++; continue; }
					if (i < s.Length && s[i] == ']') { i++; return list; }
					throw Error("Missing a comma or ']' after an array element.");
				}
			}
			if (c == '"') return ParseString(s, ref i);
			if (string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
			if (string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
			if (string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
			int start = i;
			while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
			if (i == start) throw Error("Invalid value.");
			return new Number { text = s.Substring(start, i - start) };
		}

		static string ParseString(string s, ref int i)
		{
			var sb = new StringBuilder();
			i++;
			while (i < s.Length && s[i] != '"')
			{
				char c = s[i++];
				if (c != '\\') { sb.Append(c); continue; }
				if (i >= s.Length) break;
				char e = s[i++];
				switch (e)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						if (i + 4 > s.Length) throw Error("Incorrect hex digit after \\u escape in string.");
						sb.Append((char)System.Convert.ToInt32(s.Substring(i, 4), 16));
						i += 4;
						break;
					default: sb.Append(e); break;
				}
			}
			if (i >= s.Length) throw Error("Missing a closing quotation mark in string.");
			i++;
			return sb.ToString();
		}
	}
}
