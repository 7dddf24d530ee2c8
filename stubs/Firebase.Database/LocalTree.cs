// Stand-in for the Xamarin Firebase Realtime Database client used by TELVERIX, keeping its tree
// in a local JSON file. This part holds the tree, its rules and the file it is saved to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Firebase.Database
{
    // A node is null (missing), a leaf (bool, long, double or string) or a non-empty
    // Dictionary<string, object>. Stored nodes are never changed: a write copies the
    // dictionaries along its path, so readers may keep a node without holding the lock.
    internal sealed class LocalTree
    {
        private const string FileName = "firebase-database.json";
        private static readonly char[] InvalidPathChars = { '.', '#', '$', '[', ']' };
        private static readonly char[] InvalidKeyChars = { '.', '#', '$', '[', ']', '/' };

        private readonly object _gate = new object();
        private bool _loaded;
        private object _root;
        private string _filePath;

        public object Read(string[] path)
        {
            lock (_gate)
            {
                EnsureLoaded();
                return GetAt(_root, path);
            }
        }

        public void Write(string[] path, object node)
        {
            lock (_gate)
            {
                EnsureLoaded();
                Commit(SetAt(_root, path, 0, node));
            }
        }

        // The handler runs under the lock, so no other write can come in between and it is
        // called only once.
        public void RunTransaction(string[] path, Transaction.IHandler handler, out DatabaseError error, out bool committed, out object node)
        {
            error = null;
            committed = false;
            node = null;
            lock (_gate)
            {
                try
                {
                    EnsureLoaded();
                }
                catch (Exception e)
                {
                    error = new DatabaseError(DatabaseError.OperationFailed, e.Message);
                    return;
                }

                Transaction.Result result = null;
                try
                {
                    var holder = new MutableData.Holder { Root = GetAt(_root, path) };
                    result = handler.DoTransaction(new MutableData(holder, new string[0]));
                }
                catch (Exception e)
                {
                    error = new DatabaseError(DatabaseError.UserCodeException, e.Message);
                }

                if (result != null)
                {
                    try
                    {
                        Commit(SetAt(_root, path, 0, result.Data.Node));
                        committed = true;
                    }
                    catch (Exception e)
                    {
                        error = new DatabaseError(DatabaseError.OperationFailed, e.Message);
                    }
                }
                node = GetAt(_root, path);
            }
        }

        private void EnsureLoaded()
        {
            if (_loaded)
                return;
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            if (string.IsNullOrEmpty(folder))
                throw new IOException("No local application data folder is available for " + FileName + ".");
            var filePath = Path.Combine(folder, FileName);
            object root = null;
            if (File.Exists(filePath))
            {
                using (var document = JsonDocument.Parse(File.ReadAllText(filePath)))
                    root = FromJson(document.RootElement);
            }
            _root = root;
            _filePath = filePath;
            _loaded = true;
        }

        // The file is written first, so a failed save leaves the tree in memory unchanged.
        private void Commit(object root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            var tempPath = _filePath + ".tmp";
            using (var stream = File.Create(tempPath))
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                ToJson(writer, root);
            File.Move(tempPath, _filePath, true);
            _root = root;
        }

        public static string[] ParsePath(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            var keys = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            foreach (var key in keys)
            {
                if (key.IndexOfAny(InvalidPathChars) >= 0)
                    throw new DatabaseException("Invalid Firebase Database path: " + path + ". Firebase Database paths must not contain '.', '#', '$', '[', or ']'");
            }
            return keys;
        }

        public static string[] Combine(string[] first, string[] second)
        {
            var keys = new string[first.Length + second.Length];
            first.CopyTo(keys, 0);
            second.CopyTo(keys, first.Length);
            return keys;
        }

        // Turns a value given by the caller into a node: int becomes long, dictionaries are
        // copied, and null children and empty dictionaries are dropped.
        public static object Normalize(object value)
        {
            switch (value)
            {
                case null:
                case bool _:
                case long _:
                case string _:
                    return value;
                case int number:
                    return (long)number;
                case double number:
                    if (double.IsNaN(number) || double.IsInfinity(number))
                        throw new DatabaseException("Invalid value: " + number + ". Numbers must be finite.");
                    return number;
                case IDictionary dictionary:
                    var children = new Dictionary<string, object>();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        var key = entry.Key as string;
                        if (string.IsNullOrEmpty(key) || key.IndexOfAny(InvalidKeyChars) >= 0)
                            throw new DatabaseException("Invalid key: " + entry.Key + ". Keys must not contain '/', '.', '#', '$', '[', or ']'");
                        var child = Normalize(entry.Value);
                        if (child != null)
                            children[key] = child;
                    }
                    return children.Count == 0 ? null : children;
                default:
                    throw new DatabaseException("Failed to parse node with class " + value.GetType().FullName);
            }
        }

        public static object Copy(object node)
        {
            if (!(node is Dictionary<string, object> children))
                return node;
            var copy = new Dictionary<string, object>(children.Count);
            foreach (var pair in children)
                copy[pair.Key] = Copy(pair.Value);
            return copy;
        }

        public static object GetAt(object node, string[] path)
        {
            foreach (var key in path)
            {
                if (!(node is Dictionary<string, object> children) || !children.TryGetValue(key, out node))
                    return null;
            }
            return node;
        }

        // Returns a new node with value placed at path; a null value deletes, and parents left
        // empty disappear. A leaf on the way is replaced by a dictionary when writing below it.
        public static object SetAt(object node, string[] path, int index, object value)
        {
            if (index == path.Length)
                return value;
            var children = node as Dictionary<string, object>;
            if (children == null && value == null)
                return node;
            children = children == null ? new Dictionary<string, object>() : new Dictionary<string, object>(children);
            children.TryGetValue(path[index], out var child);
            var newChild = SetAt(child, path, index + 1, value);
            if (newChild == null)
                children.Remove(path[index]);
            else
                children[path[index]] = newChild;
            return children.Count == 0 ? null : children;
        }

        private static object FromJson(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var children = new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject())
                    {
                        var child = FromJson(property.Value);
                        if (child != null)
                            children[property.Name] = child;
                    }
                    return children.Count == 0 ? null : children;
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Number:
                    return element.TryGetInt64(out var number) ? number : element.GetDouble();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Null:
                    return null;
                default:
                    throw new InvalidDataException("Unsupported JSON value in " + FileName + ": " + element.ValueKind);
            }
        }

        private static void ToJson(Utf8JsonWriter writer, object node)
        {
            switch (node)
            {
                case null:
                    writer.WriteStartObject();
                    writer.WriteEndObject();
                    break;
                case Dictionary<string, object> children:
                    writer.WriteStartObject();
                    foreach (var pair in children)
                    {
                        writer.WritePropertyName(pair.Key);
                        ToJson(writer, pair.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case bool flag:
                    writer.WriteBooleanValue(flag);
                    break;
                case long number:
                    writer.WriteNumberValue(number);
                    break;
                case double number:
                    writer.WriteNumberValue(number);
                    break;
                case string text:
                    writer.WriteStringValue(text);
                    break;
            }
        }
    }
}
