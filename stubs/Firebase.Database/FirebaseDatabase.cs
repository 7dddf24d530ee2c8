// Stand-in for the Xamarin Firebase Realtime Database client used by TELVERIX, keeping its tree
// in a local JSON file. Only the members the app calls are provided.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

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
        // Codes of the real client: OPERATION_FAILED and USER_CODE_EXCEPTION.
        internal const int OperationFailed = -2;
        internal const int UserCodeException = -11;

        internal DatabaseError(int code, string details)
        {
            Code = code;
            Details = details;
        }

        public int Code { get; }

        public string Details { get; }

        public override string ToString()
        {
            return "DatabaseError: " + Code + " - " + Details;
        }
    }

    public interface IValueEventListener
    {
        void OnCancelled(DatabaseError error);

        void OnDataChange(DataSnapshot snapshot);
    }

    public class FirebaseDatabase
    {
        public static FirebaseDatabase Instance { get; } = new FirebaseDatabase();

        internal readonly LocalTree Tree = new LocalTree();

        private FirebaseDatabase()
        {
        }

        // The real client only allows this before any other use; the local file is always
        // persistent, so the call is simply accepted.
        public void SetPersistenceEnabled(bool isEnabled)
        {
        }

        public DatabaseReference GetReference(string path)
        {
            return new DatabaseReference(this, LocalTree.ParsePath(path));
        }
    }

    public class DatabaseReference
    {
        private readonly FirebaseDatabase _database;
        private readonly string[] _path;

        internal DatabaseReference(FirebaseDatabase database, string[] path)
        {
            _database = database;
            _path = path;
        }

        public DatabaseReference Child(string path)
        {
            return new DatabaseReference(_database, LocalTree.Combine(_path, LocalTree.ParsePath(path)));
        }

        public Task SetValueAsync(object value)
        {
            // An unsupported value throws at once, as in the real client.
            var node = LocalTree.Normalize(value);
            try
            {
                _database.Tree.Write(_path, node);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        public Task RemoveValueAsync()
        {
            return SetValueAsync(null);
        }

        public void AddListenerForSingleValueEvent(IValueEventListener listener)
        {
            object node;
            try
            {
                node = _database.Tree.Read(_path);
            }
            catch (Exception e)
            {
                listener.OnCancelled(new DatabaseError(DatabaseError.OperationFailed, e.Message));
                return;
            }
            listener.OnDataChange(new DataSnapshot(node));
        }

        public void RunTransaction(Transaction.IHandler handler)
        {
            DatabaseError error;
            bool committed;
            object node;
            _database.Tree.RunTransaction(_path, handler, out error, out committed, out node);
            handler.OnComplete(error, committed, new DataSnapshot(node));
        }
    }

    public class DataSnapshot
    {
        // Tree nodes are never changed once stored, so the snapshot can keep the node itself.
        private readonly object _node;

        internal DataSnapshot(object node)
        {
            _node = node;
        }

        public long ChildrenCount
        {
            get { return _node is Dictionary<string, object> children ? children.Count : 0; }
        }

        // Null when the node does not exist, a Dictionary<string, object> copy for a node with
        // children, otherwise the leaf value (bool, long, double or string).
        public object Value
        {
            get { return LocalTree.Copy(_node); }
        }
    }

    public class MutableData
    {
        private readonly Holder _holder;
        private readonly string[] _path;

        internal sealed class Holder
        {
            public object Root;
        }

        internal MutableData(Holder holder, string[] path)
        {
            _holder = holder;
            _path = path;
        }

        internal object Node
        {
            get { return LocalTree.GetAt(_holder.Root, _path); }
        }

        public MutableData Child(string path)
        {
            return new MutableData(_holder, LocalTree.Combine(_path, LocalTree.ParsePath(path)));
        }

        // Setting null deletes this child, and parents left empty disappear.
        public object Value
        {
            get { return LocalTree.Copy(Node); }
            set { _holder.Root = LocalTree.SetAt(_holder.Root, _path, 0, LocalTree.Normalize(value)); }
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
            internal Result(MutableData data)
            {
                Data = data;
            }

            internal MutableData Data { get; }
        }

        public static Result Success(MutableData resultData)
        {
            if (resultData == null)
                throw new ArgumentNullException(nameof(resultData));
            return new Result(resultData);
        }
    }
}
