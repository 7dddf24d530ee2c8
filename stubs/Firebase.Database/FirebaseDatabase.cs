// Stand-in for the Xamarin Firebase Realtime Database client (not served here): the database tree
// is kept in firebase-database.json under LocalApplicationData (on the phone, its data folder) and
// every change is saved at once. Only the members the app calls are provided.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class DatabaseException : Exception
    {
        public DatabaseException(string message) : base(message)
        {
        }
    }

    public class DatabaseError
    {
        internal const int OperationFailed = -2;

        internal DatabaseError(string details)
        {
            Details = details;
        }

        /// <summary>
        /// This is always OperationFailed, whatever went wrong, unlike Firebase, whose errors carry
        /// their own codes.
        /// </summary>
        public int Code => OperationFailed;
        public string Details { get; }
    }

    public interface IValueEventListener
    {
        void OnCancelled(DatabaseError error);
        void OnDataChange(DataSnapshot snapshot);
    }

    public class FirebaseDatabase
    {
        private readonly object _gate = new object();
        private JObject _root;

        public static FirebaseDatabase Instance { get; } = new FirebaseDatabase();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "firebase-database.json");

        /// <summary>
        /// The empty body ignores the flag, and this stub always keeps the tree in a file, whereas
        /// Firebase turns its disk cache on or off with this call.
        /// </summary>
        public void SetPersistenceEnabled(bool isEnabled)
        {
        }

        public DatabaseReference GetReference(string path) => new DatabaseReference(Keys(path));

        internal static string[] Keys(string path)
        {
            if (path.IndexOfAny(new[] { '.', '#', '$', '[', ']' }) >= 0)
                throw new DatabaseException("Invalid Firebase Database path: " + path + ". Firebase Database paths must not contain '.', '#', '$', '[', or ']'");
            return path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Runs on the tree under the lock, loading it first; a change is saved before it returns.
        /// </summary>
        internal T Use<T>(Func<JObject, T> action, bool save)
        {
            lock (_gate)
            {
                _root = _root ?? (File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject());
                var result = action(_root);
                try
                {
                    if (save)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                        // Written aside then moved in place, so a program stopped mid-write keeps the old file.
                        File.WriteAllText(FilePath + ".tmp", _root.ToString());
                        File.Move(FilePath + ".tmp", FilePath, true);
                    }
                }
                catch
                {
                    // A change that could not be saved is dropped: the tree is read again.
                    _root = null;
                    throw;
                }
                return result;
            }
        }

        internal static JToken Get(JObject root, string[] path)
        {
            JToken node = root;
            foreach (var key in path)
                node = (node as JObject)?[key];
            return node;
        }

        /// <summary>
        /// A null value deletes the node, and the parents it leaves empty.
        /// </summary>
        internal static void Set(JObject root, string[] path, JToken value)
        {
            var parent = root;
            foreach (var key in path.Take(path.Length - 1))
            {
                if (!(parent[key] is JObject child))
                {
                    if (value == null)
                        return;
                    parent[key] = child = new JObject();
                }
                parent = child;
            }
            if (value == null || (value is JObject node && !node.HasValues))
            {
                parent.Remove(path.Last());
                for (var i = path.Length - 1; i > 0 && !((JObject)Get(root, path.Take(i).ToArray())).HasValues; i--)
                    ((JObject)Get(root, path.Take(i - 1).ToArray())).Remove(path[i - 1]);
            }
            else
            {
                parent[path.Last()] = value;
            }
        }
    }

    public class DatabaseReference
    {
        private readonly string[] _path;

        internal DatabaseReference(string[] path)
        {
            _path = path;
        }

        public DatabaseReference Child(string path) => new DatabaseReference(_path.Concat(FirebaseDatabase.Keys(path)).ToArray());

        public Task SetValueAsync(object value)
        {
            try
            {
                FirebaseDatabase.Instance.Use(root => { FirebaseDatabase.Set(root, _path, value == null ? null : JToken.FromObject(value)); return true; }, true);
                return Task.CompletedTask;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is Newtonsoft.Json.JsonException)
            {
                return Task.FromException(e);
            }
        }

        public Task RemoveValueAsync() => SetValueAsync(null);

        public void AddListenerForSingleValueEvent(IValueEventListener listener)
        {
            DataSnapshot snapshot;
            try
            {
                snapshot = FirebaseDatabase.Instance.Use(root => new DataSnapshot(FirebaseDatabase.Get(root, _path)?.DeepClone()), false);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is Newtonsoft.Json.JsonException)
            {
                listener.OnCancelled(new DatabaseError(e.Message));
                return;
            }
            // The listener is called before this method returns, on the caller's thread, unlike
            // Firebase, which calls it later on the main thread.
            listener.OnDataChange(snapshot);
        }

        /// <summary>
        /// The handler changes a copy of the node, which then replaces it.
        /// </summary>
        public void RunTransaction(Transaction.IHandler handler)
        {
            DataSnapshot snapshot;
            try
            {
                snapshot = FirebaseDatabase.Instance.Use(root =>
                {
                    var copy = new JObject();
                    if (FirebaseDatabase.Get(root, _path) is JToken node)
                        copy["value"] = node.DeepClone();
                    // The handler runs once and its Result is ignored, so every change commits,
                    // unlike Firebase, which may rerun the handler and commits only a
                    // Transaction.Success result.
                    handler.DoTransaction(new MutableData(copy, new[] { "value" }));
                    FirebaseDatabase.Set(root, _path, copy["value"]);
                    return new DataSnapshot(copy["value"]);
                }, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is Newtonsoft.Json.JsonException)
            {
                handler.OnComplete(new DatabaseError(e.Message), false, new DataSnapshot(null));
                return;
            }
            handler.OnComplete(null, true, snapshot);
        }
    }

    public class DataSnapshot
    {
        private readonly JToken _node;

        internal DataSnapshot(JToken node)
        {
            _node = node;
        }

        public long ChildrenCount => (_node as JObject)?.Count ?? 0;

        /// <summary>
        /// Null when the node does not exist, a dictionary of the children's values for a node
        /// with children, else the value.
        /// </summary>
        public object Value => ToValue(_node);

        private static object ToValue(JToken node) => node is JObject children
            ? children.Properties().ToDictionary(p => p.Name, p => ToValue(p.Value))
            : (node as JValue)?.Value;
    }

    public class MutableData
    {
        private readonly JObject _root;
        private readonly string[] _path;

        internal MutableData(JObject root, string[] path)
        {
            _root = root;
            _path = path;
        }

        public MutableData Child(string path) => new MutableData(_root, _path.Concat(FirebaseDatabase.Keys(path)).ToArray());

        public object Value
        {
            get => (FirebaseDatabase.Get(_root, _path) as JValue)?.Value;
            set => FirebaseDatabase.Set(_root, _path, value == null ? null : JToken.FromObject(value));
        }
    }

    public class Transaction
    {
        public interface IHandler
        {
            Result DoTransaction(MutableData currentData);
            void OnComplete(DatabaseError error, bool committed, DataSnapshot currentData);
        }

        public class Result
        {
        }

        /// <summary>
        /// The data passed in is ignored; the commit uses whatever the handler wrote.
        /// </summary>
        public static Result Success(MutableData resultData) => new Result();
    }
}
