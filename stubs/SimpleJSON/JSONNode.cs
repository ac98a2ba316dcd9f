// Stand-in for the SimpleJSON library core: a JSON node tree that parses and writes JSON text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public abstract class JSONNode
    {
        public struct Enumerator
        {
            readonly IEnumerator<KeyValuePair<string, JSONNode>> inner;
            internal Enumerator(IEnumerable<KeyValuePair<string, JSONNode>> items) { inner = items?.GetEnumerator(); }
            public KeyValuePair<string, JSONNode> Current => inner == null ? default : inner.Current;
            public bool MoveNext() => inner != null && inner.MoveNext();
        }

        public virtual JSONNode this[int index] { get { return null; } set { } }
        public virtual JSONNode this[string key] { get { return null; } set { } }
        public virtual string Value { get { return ""; } set { } }
        public virtual int Count => 0;

        public virtual bool IsNull => false;
        public virtual bool IsBoolean => false;
        public virtual bool IsNumber => false;
        public virtual bool IsString => false;
        public virtual bool IsArray => false;
        public virtual bool IsObject => false;

        public virtual void Add(string key, JSONNode item) { }
        public virtual void Add(JSONNode item) { Add(null, item); }
        public virtual JSONNode Remove(string key) { return null; }

        internal virtual IEnumerable<KeyValuePair<string, JSONNode>> Items { get { yield break; } }
        public IEnumerable<JSONNode> Children { get { foreach (var p in Items) yield return p.Value; } }
        public Enumerator GetEnumerator() => new Enumerator(Items);

        public virtual double AsDouble
        {
            get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0; }
            set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
        }
        public virtual float AsFloat { get { return (float)AsDouble; } set { AsDouble = value; } }
        public virtual int AsInt { get { return (int)AsDouble; } set { AsDouble = value; } }
        public virtual long AsLong
        {
            get { long v; return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (long)AsDouble; }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }
        public virtual bool AsBool
        {
            get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value) && Value != "0"; }
            set { Value = value ? "true" : "false"; }
        }
        public virtual JSONArray AsArray => this as JSONArray;
        public virtual JSONObject AsObject => this as JSONObject;

        public static implicit operator JSONNode(string s) => s == null ? (JSONNode)JSONNull.Instance : new JSONString(s);
        public static implicit operator string(JSONNode d) => d == null ? null : d.Value;
        public static implicit operator JSONNode(double n) => new JSONNumber(n);
        public static implicit operator double(JSONNode d) => d == null ? 0 : d.AsDouble;
        public static implicit operator JSONNode(float n) => new JSONNumber(n);
        public static implicit operator float(JSONNode d) => d == null ? 0 : d.AsFloat;
        public static implicit operator JSONNode(int n) => new JSONNumber(n);
        public static implicit operator int(JSONNode d) => d == null ? 0 : d.AsInt;
        public static implicit operator JSONNode(long n) => new JSONNumber(n);
        public static implicit operator long(JSONNode d) => d == null ? 0 : d.AsLong;
        public static implicit operator JSONNode(bool b) => new JSONBool(b);
        public static implicit operator bool(JSONNode d) => d != null && d.AsBool;
        public static implicit operator JSONNode(KeyValuePair<string, JSONNode> p) => p.Value;

        static bool IsNullish(object o) => o is null || o is JSONNull || (o is JSONLazyCreator lazy && !lazy.IsMade);
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool an = IsNullish(a), bn = IsNullish(b);
            if (an || bn) return an && bn;
            return a.Equals(b);
        }
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => ReferenceEquals(this, obj);
        public override int GetHashCode() => base.GetHashCode();

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb, 0, false);
            return sb.ToString();
        }

        public string ToString(int indent)
        {
            var sb = new StringBuilder();
            Write(sb, indent, true);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb, int indent, bool pretty);

        internal static void WriteString(StringBuilder sb, string s) => UnityEngine.JsonUtility.WriteString(sb, s);

        public static JSONNode Parse(string aJSON) => new JSONParser(aJSON).ParseRoot();
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> list = new List<JSONNode>();
        public override bool IsArray => true;
        public override int Count => list.Count;
        public override JSONNode this[int index]
        {
            get { return index < 0 || index >= list.Count ? new JSONLazyCreator(this) : list[index]; }
            set
            {
                value = value ?? JSONNull.Instance;
                if (index < 0 || index >= list.Count) list.Add(value);
                else list[index] = value;
            }
        }
        public override JSONNode this[string key] { get { return new JSONLazyCreator(this); } set { Add(value); } }
        public override void Add(string key, JSONNode item) { list.Add(item ?? JSONNull.Instance); }
        public override JSONNode Remove(string key) { return null; }
        internal override IEnumerable<KeyValuePair<string, JSONNode>> Items
        {
            get { foreach (var n in list.ToArray()) yield return new KeyValuePair<string, JSONNode>(string.Empty, n); }
        }

        internal override void Write(StringBuilder sb, int indent, bool pretty)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                JSONParser.NewLine(sb, indent + 2, pretty);
                list[i].Write(sb, indent + 2, pretty);
            }
            if (list.Count > 0) JSONParser.NewLine(sb, indent, pretty);
            sb.Append(']');
        }
    }

    public class JSONObject : JSONNode
    {
        readonly Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();
        readonly List<string> order = new List<string>();
        public override bool IsObject => true;
        public override int Count => order.Count;
        public override JSONNode this[string key]
        {
            get { JSONNode n; return dict.TryGetValue(key, out n) ? n : new JSONLazyCreator(this, key); }
            set { Add(key, value); }
        }
        public override JSONNode this[int index]
        {
            get { return index < 0 || index >= order.Count ? null : dict[order[index]]; }
            set { if (index >= 0 && index < order.Count) dict[order[index]] = value ?? JSONNull.Instance; }
        }
        public override void Add(string key, JSONNode item)
        {
            if (key == null) key = Guid.NewGuid().ToString();
            if (!dict.ContainsKey(key)) order.Add(key);
            dict[key] = item ?? JSONNull.Instance;
        }
        public override JSONNode Remove(string key)
        {
            JSONNode n;
            if (!dict.TryGetValue(key, out n)) return null;
            dict.Remove(key);
            order.Remove(key);
            return n;
        }
        internal override IEnumerable<KeyValuePair<string, JSONNode>> Items
        {
            get { foreach (var k in order.ToArray()) yield return new KeyValuePair<string, JSONNode>(k, dict[k]); }
        }

        internal override void Write(StringBuilder sb, int indent, bool pretty)
        {
            sb.Append('{');
            for (int i = 0; i < order.Count; i++)
            {
                if (i > 0) sb.Append(',');
                JSONParser.NewLine(sb, indent + 2, pretty);
                WriteString(sb, order[i]);
                sb.Append(pretty ? " : " : ":");
                dict[order[i]].Write(sb, indent + 2, pretty);
            }
            if (order.Count > 0) JSONParser.NewLine(sb, indent, pretty);
            sb.Append('}');
        }
    }

    public class JSONString : JSONNode
    {
        string data;
        public JSONString(string aData) { data = aData ?? ""; }
        public override bool IsString => true;
        public override string Value { get { return data; } set { data = value ?? ""; } }
        internal override void Write(StringBuilder sb, int indent, bool pretty) => WriteString(sb, data);
    }

    public class JSONNumber : JSONNode
    {
        double data;
        public JSONNumber(double aData) { data = aData; }
        public override bool IsNumber => true;
        public override string Value
        {
            get { return data.ToString("R", CultureInfo.InvariantCulture); }
            set { double v; if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) data = v; }
        }
        public override double AsDouble { get { return data; } set { data = value; } }
        public override long AsLong { get { return (long)data; } set { data = value; } }
        internal override void Write(StringBuilder sb, int indent, bool pretty) => sb.Append(Value);
    }

    public class JSONBool : JSONNode
    {
        bool data;
        public JSONBool(bool aData) { data = aData; }
        public override bool IsBoolean => true;
        public override string Value { get { return data ? "true" : "false"; } set { bool v; if (bool.TryParse(value, out v)) data = v; } }
        public override bool AsBool { get { return data; } set { data = value; } }
        internal override void Write(StringBuilder sb, int indent, bool pretty) => sb.Append(Value);
    }

    public class JSONNull : JSONNode
    {
        public static readonly JSONNull Instance = new JSONNull();
        public override bool IsNull => true;
        public override string Value { get { return "null"; } set { } }
        public override bool AsBool { get { return false; } set { } }
        internal override void Write(StringBuilder sb, int indent, bool pretty) => sb.Append("null");
    }

    // A node read from a missing key or index: it stands for null and, when written to, creates itself in its parent.
    internal class JSONLazyCreator : JSONNode
    {
        readonly JSONNode parent;
        readonly string key;
        JSONNode made;

        internal bool IsMade => made != null;

        public JSONLazyCreator(JSONNode parent, string key = null) { this.parent = parent; this.key = key; }

        T Put<T>(T created) where T : JSONNode
        {
            if (key == null && made == null) parent.Add(created);
            else if (key != null) parent[key] = created;
            made = created;
            return created;
        }

        JSONArray Array() => made as JSONArray ?? Put(new JSONArray());
        JSONObject Object() => made as JSONObject ?? Put(new JSONObject());

        public override JSONNode this[int index] { get { return made != null ? made[index] : new JSONLazyCreator(this); } set { Array()[index] = value; } }
        public override JSONNode this[string key] { get { return made != null ? made[key] : new JSONLazyCreator(this, key); } set { Object()[key] = value; } }
        public override void Add(string key, JSONNode item)
        {
            if (key == null) Array().Add(item);
            else Object().Add(key, item);
        }
        public override JSONArray AsArray => Array();
        public override JSONObject AsObject => Object();
        public override string Value { get { return made != null ? made.Value : ""; } set { Put(new JSONString(value)); } }
        public override double AsDouble { get { return made != null ? made.AsDouble : 0; } set { Put(new JSONNumber(value)); } }
        public override long AsLong { get { return made != null ? made.AsLong : 0; } set { Put(new JSONNumber(value)); } }
        public override bool AsBool { get { return made != null && made.AsBool; } set { Put(new JSONBool(value)); } }
        internal override void Write(StringBuilder sb, int indent, bool pretty) => sb.Append("null");
    }

    internal class JSONParser
    {
        readonly string s;
        int p;

        public JSONParser(string text) { s = text ?? ""; }

        internal static void NewLine(StringBuilder sb, int indent, bool pretty)
        {
            if (pretty) sb.Append('\n').Append(' ', indent);
        }

        public JSONNode ParseRoot()
        {
            SkipWs();
            if (p >= s.Length) return null;
            var n = ParseValue();
            SkipWs();
            if (p < s.Length) throw Error("unexpected text after the value");
            return n;
        }

        Exception Error(string what) => new Exception($"JSON parse: {what} at {p}");

        void SkipWs() { while (p < s.Length && char.IsWhiteSpace(s[p])) p++; }

        void Expect(char c)
        {
            SkipWs();
            if (p >= s.Length || s[p] != c) throw Error($"'{c}' expected");
            p++;
        }

        JSONNode ParseValue()
        {
            SkipWs();
            if (p >= s.Length) throw Error("value expected");
            char c = s[p];
            if (c == '{')
            {
                p++;
                var o = new JSONObject();
                SkipWs();
                if (p < s.Length && s[p] == '}') { p++; return o; }
                while (true)
                {
                    SkipWs();
                    if (p >= s.Length || (s[p] != '"' && s[p] != '\'')) throw Error("key expected");
                    string k = ParseString();
                    Expect(':');
                    o.Add(k, ParseValue());
                    SkipWs();
                    if (p < s.Length && s[p] == ',') { p++; continue; }
                    Expect('}');
                    return o;
                }
            }
            if (c == '[')
            {
                p++;
                var a = new JSONArray();
                SkipWs();
                if (p < s.Length && s[p] == ']') { p++; return a; }
                while (true)
                {
                    a.Add(ParseValue());
                    SkipWs();
                    if (p < s.Length && s[p] == ',') { p++; continue; }
                    Expect(']');
                    return a;
                }
            }
            if (c == '"' || c == '\'') return new JSONString(ParseString());
            int start = p;
            while (p < s.Length && ",]} \t\r\n".IndexOf(s[p]) < 0) p++;
            string token = s.Substring(start, p - start);
            switch (token)
            {
                case "true": return new JSONBool(true);
                case "false": return new JSONBool(false);
                case "null": return JSONNull.Instance;
            }
            double d;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new JSONNumber(d);
            throw Error($"bad token '{token}'");
        }

        string ParseString()
        {
            char quote = s[p++];
            var sb = new StringBuilder();
            while (p < s.Length && s[p] != quote)
            {
                char c = s[p++];
                if (c != '\\') { sb.Append(c); continue; }
                if (p >= s.Length) break;
                char e = s[p++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (p + 4 > s.Length) throw Error("bad \\u escape");
                        sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber));
                        p += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
            if (p >= s.Length) throw Error("unterminated string");
            p++;
            return sb.ToString();
        }
    }
}
