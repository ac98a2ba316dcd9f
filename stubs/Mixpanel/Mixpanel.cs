// Stand-in for the Mixpanel SDK: values are built for real; tracking calls are accepted and dropped.
using System.Collections.Generic;
using UnityEngine;

namespace mixpanel
{
    public class Value
    {
        readonly object data;
        Dictionary<string, Value> members;

        public Value() { }
        public Value(string v) { data = v; }
        public Value(int v) { data = v; }
        public Value(bool v) { data = v; }
        public Value(float v) { data = v; }
        public Value(double v) { data = v; }

        public Value this[string key]
        {
            get { Value v = null; members?.TryGetValue(key, out v); return v; }
            set { (members = members ?? new Dictionary<string, Value>())[key] = value; }
        }

        public static implicit operator Value(string v) => new Value(v);
        public static implicit operator Value(int v) => new Value(v);
        public static implicit operator Value(bool v) => new Value(v);
        public static implicit operator Value(float v) => new Value(v);
        public static implicit operator Value(double v) => new Value(v);
    }

    public class Mixpanel : MonoBehaviour
    {
        public class People
        {
            internal People() { }
            public void Set(string property, Value value) { }
            public void Set(Value properties) { }
            public void Increment(string property, Value by) { }
            public void TrackCharge(double amount) { }
        }

        public static People people { get; } = new People();
        public static void Track(string eventName, Value properties = null) { }
        public static void Register(string key, Value value) { }
    }
}
