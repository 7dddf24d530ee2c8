/*
 * Stores which videos a user has watched in the Firebase Realtime Database. There is one node per
 * user and channel, named userId_channelId, with a child per video id set to true. Single updates
 * write or remove one child, and batch updates run a transaction through TransactionHandler. Reads
 * attach a SingleValueEventListener that maps the node's children into a list. Both helper classes
 * turn Firebase callbacks into tasks via a TaskCompletionSource, and every public method records
 * failures for analytics before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Database;
using TELVERIX.Models;
using TELVERIX.Services;
using TELVERIX.DataAccess;
using Android.Util;
using Object = Java.Lang.Object;
using System.Collections;

namespace TELVERIX.Droid.Services
{
    public class AndroidVideoWatchedStorageService : IVideoWatchedStorageService
    {

        public AndroidVideoWatchedStorageService()
        {
            //We want to activate persistent cache otherwise we recreate the object not in the cache which will lead to an error.
            FirebaseDatabase.Instance.SetPersistenceEnabled(true);
        }

        public async Task<List<string>> GetSeenVideoAsync(string userId, string channelId)
        {
            try
            {
                // For user "u1" and channel "c9", the node is "u1_c9"; the setters build the same
                // path.
                var path = userId + "_" + channelId;

                var videosRef = FirebaseDatabase.Instance.GetReference(path);
                // The mapper returns the key for a true value and null otherwise. Entries stored
                // as false therefore appear as null items in the list rather than being left out.
                var listener = new SingleValueEventListener<string>((k, v) =>
                {
                    if ((bool)v == true)
                        return (string)k;
                    else
                        return null;
                });

                // The listener fires once with the node's current value and is then detached.
                videosRef.AddListenerForSingleValueEvent(listener);

                var results = await listener.GetResultsAsync();

                return results;
            }
            catch (Exception e)
            {
                ErrorManagementService.RecordExceptionForAnalytic(e, nameof(AndroidVideoWatchedStorageService), nameof(GetSeenVideoAsync));
                throw;
            }
        }

        /// <summary>
        /// Set the given video as not seen
        /// </summary>
        /// <exception cref="Exception">Throws exception in case of failure</exception>
        /// <param name="userId"></param>
        /// <param name="videoId"></param>
        public async Task SetVideoAsNotSeenAsync(string userId, string videoId, string channelId)
        {
            try
            {
                var path = userId + "_" + channelId;
                var videosRef = FirebaseDatabase.Instance.GetReference(path);

                // Removing the child, rather than writing false, keeps not-seen videos out of the
                // node entirely.
                await videosRef.Child(videoId).RemoveValueAsync();
            }
            catch (Exception e)
            {
                ErrorManagementService.RecordExceptionForAnalytic(e, nameof(AndroidVideoWatchedStorageService), nameof(SetVideoAsNotSeenAsync));
                throw;
            }
        }

        /// <summary>
        /// Set the given video as seen
        /// </summary>
        /// <exception cref="Exception">Throws exception in case of failure</exception>
        /// <param name="userId"></param>
        /// <param name="videoId"></param>
        public async Task SetVideoAsSeenAsync(string userId, string videoId, string channelId)
        {
            try
            {
                var path = userId + "_" + channelId;
                var videosRef = FirebaseDatabase.Instance.GetReference(path);

                await videosRef.Child(videoId).SetValueAsync(true);
            }
            catch (Exception e)
            {
                ErrorManagementService.RecordExceptionForAnalytic(e, nameof(AndroidVideoWatchedStorageService), nameof(SetVideoAsSeenAsync));
                throw;
            }
        }


        /// <summary>
        /// Set the given videos as seen
        /// </summary>
        /// <exception cref="Exception">Throws exception in case of failure</exception>
        /// <param name="userId"></param>
        /// <param name="videoIds"></param>
        public async Task SetVideosAsSeenAsync(string userId, List<string> videoIds, string channelId)
        {
            try
            {
                var path = userId + "_" + channelId;

                // The transaction writes every id in one atomic update of the node instead of one
                // request per video. Firebase may run the handler again if the node changed
                // concurrently. Setting the same children again gives the same result.
                var handler = new TransactionHandler(videoIds, (currentData) =>
                {
                    foreach (var videoId in videoIds)
                    {
                        currentData.Child(videoId).Value = true;
                    }
                });

                FirebaseDatabase.Instance.GetReference(path).RunTransaction(handler);
                // Completes through OnComplete; a Firebase error becomes an exception here and
                // reaches the catch below.
                await handler.WaitCompletionAsync();
            }
            catch (Exception e)
            {
                ErrorManagementService.RecordExceptionForAnalytic(e, nameof(AndroidVideoWatchedStorageService), nameof(SetVideosAsSeenAsync));
                throw;
            }
        }

        /// <summary>
        /// Set the given videos as not seen
        /// </summary>
        /// <exception cref="Exception">Throws exception in case of failure</exception>
        /// <param name="userId"></param>
        /// <param name="videoIds"></param>
        public async Task SetVideosAsNotSeenAsync(string userId, List<string> videoIds, string channelId)
        {
            try
            {
                var path = userId+"_"+channelId;

                var handler = new TransactionHandler(videoIds, (currentData) =>
                {
                    foreach(var videoId in videoIds)
                    {
                        // Setting a child's value to null deletes it, matching
                        // SetVideoAsNotSeenAsync.
                        currentData.Child(videoId).Value = null;
                    }
                });

                FirebaseDatabase.Instance.GetReference(path).RunTransaction(handler);
                await handler.WaitCompletionAsync();
            }
            catch (Exception e)
            {
                ErrorManagementService.RecordExceptionForAnalytic(e, nameof(AndroidVideoWatchedStorageService), nameof(SetVideosAsNotSeenAsync));
                throw;
            }
        }
    }


    /// <summary>
    /// Adapts a Firebase transaction to a task. DoTransaction applies the supplied edit to the
    /// node's data and always returns success, and OnComplete settles the task.
    /// </summary>
    class TransactionHandler : Java.Lang.Object, Firebase.Database.Transaction.IHandler
    {
        TaskCompletionSource<bool> _taskCompletionSource;
        private readonly System.Collections.Generic.List<string> _videoIds;
        private readonly Action<MutableData> _actionToPerform;

        public TransactionHandler(System.Collections.Generic.List<string> videoIds, Action<MutableData> actionToPerform)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            _videoIds = videoIds;
            _actionToPerform = actionToPerform;
        }

        public Task WaitCompletionAsync()
        {
            return _taskCompletionSource.Task;
        }

        public Firebase.Database.Transaction.Result DoTransaction(MutableData currentData)
        {
            _actionToPerform(currentData);

            return Firebase.Database.Transaction.Success(currentData);
        }

        /// <summary>
        /// Only a non-null error faults the task; otherwise it completes with true. The TrySet
        /// calls keep a repeated callback from throwing.
        /// </summary>
        public void OnComplete(DatabaseError error, bool committed, DataSnapshot currentData)
        {
            if (error != null)
            {
                // The message joins the error code and details with " - ".
                _taskCompletionSource.TrySetException(new Exception(error.Code + " - " + error.Details));
            }
            else
            {
                _taskCompletionSource.TrySetResult(true);
            }
        }
    }


    /// <summary>
    /// Adapts a single value event to a task whose result is the node's children, each run through
    /// the mapper.
    /// </summary>
    class SingleValueEventListener<T> : Java.Lang.Object, IValueEventListener
    {
        TaskCompletionSource<List<T>> _taskCompletionSource;
        readonly Func<object,object,T> _mapper;

        public Task<List<T>> GetResultsAsync()
        {
            return _taskCompletionSource.Task;
        }

        public SingleValueEventListener(Func<object, object, T> mapper)
        {
            _taskCompletionSource = new TaskCompletionSource<List<T>>();
            _mapper = mapper;
        }

        public void OnCancelled(DatabaseError error)
        {
            // A cancelled read, such as one refused by database rules, fails the awaiting task.
            _taskCompletionSource.TrySetException(new Exception(error.Code + " - " + error.Details));
        }

        public void OnDataChange(DataSnapshot snapshot)
        {
            // Capacity is the child count. A missing node, whose value is null, yields an empty
            // list, not an error.
            var toReturn = new List<T>((int)snapshot.ChildrenCount);

            if (snapshot.Value == null)
            {
                _taskCompletionSource.TrySetResult(toReturn);
                return;
            }

            // A node with children arrives as a dictionary from child key to value. Each entry is
            // mapped; in GetSeenVideoAsync, key "v1" with value true becomes "v1".
            var valueDictionnary = snapshot.Value as System.Collections.IDictionary;
            foreach (System.Collections.DictionaryEntry dictionnaryEntry in valueDictionnary)
                toReturn.Add(_mapper(dictionnaryEntry.Key, dictionnaryEntry.Value));

            _taskCompletionSource.TrySetResult(toReturn);
        }
    }
}
