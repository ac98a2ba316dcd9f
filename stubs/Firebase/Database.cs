// Stand-in for the Firebase Realtime Database: a tree of values kept in memory, with value listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        internal readonly object Gate = new object();
        internal readonly Dictionary<string, object> Root = new Dictionary<string, object>();
        internal readonly List<KeyValuePair<string, EventHandler<ValueChangedEventArgs>>> Listeners = new List<KeyValuePair<string, EventHandler<ValueChangedEventArgs>>>();

        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference GetReference(string path) => new DatabaseReference(this, Split(path));

        internal static string[] Split(string path) => (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        // Copies a value into the tree's form: maps become Dictionary<string, object>, whole numbers long, other numbers double.
        internal static object Normalize(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b;
                case int _: case long _: case short _: case byte _: case uint _: case sbyte _: case ushort _: return Convert.ToInt64(value);
                case float _: case double _: case decimal _: return Convert.ToDouble(value);
                case System.Collections.IDictionary map:
                    var node = new Dictionary<string, object>();
                    foreach (System.Collections.DictionaryEntry e in map)
                    {
                        var v = Normalize(e.Value);
                        if (v != null) node[Convert.ToString(e.Key)] = v;
                    }
                    return node.Count == 0 ? null : node;
                case System.Collections.IList list:
                    var items = new Dictionary<string, object>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        var v = Normalize(list[i]);
                        if (v != null) items[i.ToString()] = v;
                    }
                    return items.Count == 0 ? null : items;
                default: return value.ToString();
            }
        }

        internal static object Copy(object value)
        {
            var node = value as Dictionary<string, object>;
            return node == null ? value : node.ToDictionary(p => p.Key, p => Copy(p.Value));
        }

        internal object Read(string[] path)
        {
            object at = Root;
            foreach (var key in path)
            {
                var node = at as Dictionary<string, object>;
                if (node == null || !node.TryGetValue(key, out at)) return null;
            }
            return path.Length == 0 && Root.Count == 0 ? null : at;
        }

        internal void Write(string[] path, object value)
        {
            if (path.Length == 0)
            {
                Root.Clear();
                var map = value as Dictionary<string, object>;
                if (map != null) foreach (var p in map) Root[p.Key] = p.Value;
                return;
            }
            var parents = new List<Dictionary<string, object>> { Root };
            for (int i = 0; i < path.Length - 1; i++)
            {
                object next;
                var child = parents[i].TryGetValue(path[i], out next) ? next as Dictionary<string, object> : null;
                if (child == null)
                {
                    if (value == null) return;
                    parents[i][path[i]] = child = new Dictionary<string, object>();
                }
                parents.Add(child);
            }
            if (value == null) parents[path.Length - 1].Remove(path[path.Length - 1]);
            else parents[path.Length - 1][path[path.Length - 1]] = value;
            for (int i = path.Length - 1; i > 0 && parents[i].Count == 0; i--) parents[i - 1].Remove(path[i - 1]);
        }

        // Tells the listeners at, above and below the written paths.
        internal void Notify(IEnumerable<string[]> written)
        {
            var calls = new List<Action>();
            lock (Gate)
            {
                foreach (var listener in Listeners)
                {
                    var at = Split(listener.Key);
                    if (!written.Any(w => Related(w, at))) continue;
                    var handler = listener.Value;
                    var args = new ValueChangedEventArgs(new DataSnapshot(at.LastOrDefault(), Copy(Read(at))));
                    calls.Add(() => handler(this, args));
                }
            }
            foreach (var call in calls) call();
        }

        static bool Related(string[] a, string[] b)
        {
            int n = Math.Min(a.Length, b.Length);
            for (int i = 0; i < n; i++) if (a[i] != b[i]) return false;
            return true;
        }
    }

    public class DatabaseReference
    {
        readonly FirebaseDatabase database;
        readonly string[] path;

        internal DatabaseReference(FirebaseDatabase database, string[] path) { this.database = database; this.path = path; }

        public string Key => path.LastOrDefault();

        public DatabaseReference Child(string pathString) => new DatabaseReference(database, path.Concat(FirebaseDatabase.Split(pathString)).ToArray());

        public Task<DataSnapshot> GetValueAsync()
        {
            lock (database.Gate) return Task.FromResult(new DataSnapshot(Key, FirebaseDatabase.Copy(database.Read(path))));
        }

        public Task SetValueAsync(object value)
        {
            var normalized = FirebaseDatabase.Normalize(value);
            lock (database.Gate) database.Write(path, normalized);
            database.Notify(new[] { path });
            return Task.CompletedTask;
        }

        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            var written = new List<string[]>();
            lock (database.Gate)
            {
                foreach (var pair in update)
                {
                    var at = path.Concat(FirebaseDatabase.Split(pair.Key)).ToArray();
                    database.Write(at, FirebaseDatabase.Normalize(pair.Value));
                    written.Add(at);
                }
            }
            database.Notify(written);
            return Task.CompletedTask;
        }

        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction)
        {
            DataSnapshot snapshot;
            lock (database.Gate)
            {
                var data = new MutableData(Key, FirebaseDatabase.Copy(database.Read(path)));
                TransactionResult result;
                try { result = transaction(data); }
                catch (Exception e) { return Task.FromException<DataSnapshot>(new DatabaseException("Transaction failed: " + e.Message, e)); }
                if (result == null || !result.IsSuccess)
                    return Task.FromException<DataSnapshot>(new DatabaseException("The transaction was aborted.", null));
                database.Write(path, FirebaseDatabase.Normalize(result.Data.Value));
                snapshot = new DataSnapshot(Key, FirebaseDatabase.Copy(database.Read(path)));
            }
            database.Notify(new[] { path });
            return Task.FromResult(snapshot);
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add
            {
                DataSnapshot snapshot;
                lock (database.Gate)
                {
                    database.Listeners.Add(new KeyValuePair<string, EventHandler<ValueChangedEventArgs>>(string.Join("/", path), value));
                    snapshot = new DataSnapshot(Key, FirebaseDatabase.Copy(database.Read(path)));
                }
                value(this, new ValueChangedEventArgs(snapshot));
            }
            remove
            {
                lock (database.Gate)
                {
                    var key = string.Join("/", path);
                    int i = database.Listeners.FindIndex(l => l.Key == key && l.Value == value);
                    if (i >= 0) database.Listeners.RemoveAt(i);
                }
            }
        }
    }

    public class DataSnapshot
    {
        internal DataSnapshot(string key, object value) { Key = key; Value = value; }
        public string Key { get; }
        public object Value { get; }
    }

    public class MutableData
    {
        internal MutableData(string key, object value) { Key = key; Value = value; }
        public string Key { get; }
        public object Value { get; set; }
    }

    public class TransactionResult
    {
        TransactionResult(bool success, MutableData data) { IsSuccess = success; Data = data; }
        public bool IsSuccess { get; }
        internal MutableData Data { get; }
        public static TransactionResult Success(MutableData resultData) => new TransactionResult(true, resultData);
        public static TransactionResult Abort() => new TransactionResult(false, null);
    }

    public class DatabaseError
    {
        public string Message { get; }
    }

    public class DatabaseException : Exception
    {
        public DatabaseException(string message, Exception inner) : base(message, inner) { }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
        public DataSnapshot Snapshot { get; }
        public DatabaseError DatabaseError { get; }
    }
}
