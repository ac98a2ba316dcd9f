// Stand-in for the Kii Cloud SDK: users and buckets kept in memory for the process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace KiiCorp.Cloud.Storage
{
    public delegate void KiiUserCallback(KiiUser user, Exception exception);
    public delegate void KiiObjectCallback(KiiObject obj, Exception exception);
    public delegate void KiiQueryCallback<T>(KiiQueryResult<T> result, Exception exception);

    public class CloudException : Exception
    {
        public CloudException(int status, string body) : base(body) { Status = status; }
        public int Status { get; }
    }

    public class KiiUser
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, KiiUser> users = new Dictionary<string, KiiUser>();
        readonly string password;

        KiiUser(string username, string password) { Username = username; this.password = password; }

        public static KiiUser CurrentUser { get; private set; }
        public string Username { get; }

        // Signs in; a name seen for the first time is registered with the given password.
        public static void LogIn(string username, string password, KiiUserCallback callback)
        {
            KiiUser user = null;
            Exception error = null;
            lock (gate)
            {
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                    error = new ArgumentException("username and password are required");
                else if (!users.TryGetValue(username, out user))
                    users[username] = user = new KiiUser(username, password);
                else if (user.password != password)
                    error = new CloudException(400, "invalid_grant: wrong username or password");
                if (error != null) user = null;
                else CurrentUser = user;
            }
            callback?.Invoke(user, error);
        }

        public static void LogOut() { CurrentUser = null; }

        public KiiBucket Bucket(string name) => new KiiBucket(Username + "/" + name);
    }

    public class KiiBucket
    {
        internal static readonly object Gate = new object();
        static readonly Dictionary<string, Dictionary<string, Dictionary<string, object>>> store =
            new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
        readonly string path;

        internal KiiBucket(string path) { this.path = path; }

        internal Dictionary<string, Dictionary<string, object>> Objects
        {
            get
            {
                Dictionary<string, Dictionary<string, object>> objects;
                if (!store.TryGetValue(path, out objects)) store[path] = objects = new Dictionary<string, Dictionary<string, object>>();
                return objects;
            }
        }

        public KiiObject NewKiiObject() => new KiiObject(this, null, new Dictionary<string, object>());

        public void Query(KiiQuery query, KiiQueryCallback<KiiObject> callback)
        {
            var result = new KiiQueryResult<KiiObject>();
            lock (Gate)
            {
                foreach (var entry in Objects)
                    if (query == null || query.Matches(entry.Value))
                        result.Add(new KiiObject(this, entry.Key, new Dictionary<string, object>(entry.Value)));
            }
            callback?.Invoke(result, null);
        }
    }

    public class KiiObject
    {
        readonly KiiBucket bucket;
        readonly Dictionary<string, object> fields;
        string id;

        internal KiiObject(KiiBucket bucket, string id, Dictionary<string, object> fields)
        {
            this.bucket = bucket;
            this.id = id;
            this.fields = fields;
        }

        public object this[string key]
        {
            get
            {
                object value;
                if (!fields.TryGetValue(key, out value)) throw new ArgumentException("no field " + key);
                return value;
            }
            set { fields[key] = value; }
        }

        public bool Has(string key) => fields.ContainsKey(key);

        public IEnumerable<string> Keys() => fields.Keys.ToList();

        public void SaveAllFields(bool overwrite, KiiObjectCallback callback)
        {
            Exception error = null;
            lock (KiiBucket.Gate)
            {
                if (id != null && !bucket.Objects.ContainsKey(id))
                    error = new CloudException(404, "OBJECT_NOT_FOUND");
                else
                {
                    if (id == null) id = Guid.NewGuid().ToString("N");
                    bucket.Objects[id] = new Dictionary<string, object>(fields);
                }
            }
            callback?.Invoke(error == null ? this : null, error);
        }

        public void Delete(KiiObjectCallback callback)
        {
            Exception error = null;
            lock (KiiBucket.Gate)
            {
                if (id == null || !bucket.Objects.Remove(id))
                    error = new CloudException(404, "OBJECT_NOT_FOUND");
            }
            callback?.Invoke(error == null ? this : null, error);
        }
    }

    public class KiiQueryResult<T> : List<T>
    {
    }

    public class KiiQuery
    {
        readonly KiiClause clause;
        public KiiQuery(KiiClause clause) { this.clause = clause; }
        internal bool Matches(Dictionary<string, object> fields) => clause == null || clause.Matches(fields);
    }

    public class KiiClause
    {
        readonly string key;
        readonly object value;

        KiiClause(string key, object value) { this.key = key; this.value = value; }

        public static KiiClause Equals(string key, object value) => new KiiClause(key, value);

        internal bool Matches(Dictionary<string, object> fields)
        {
            object v;
            if (!fields.TryGetValue(key, out v)) return false;
            if (IsNumber(v) && IsNumber(value)) return Convert.ToDouble(v) == Convert.ToDouble(value);
            return object.Equals(v, value);
        }

        static bool IsNumber(object o) => o is int || o is long || o is float || o is double || o is short || o is byte || o is decimal;
    }
}

namespace Kii
{
    // Only imported by the app; nothing of it is called.
    public static class KiiSdk { }
}
