using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TELVERIX.Enumerables
{
    /// <summary>
    /// A group of items under a key, such as videos under their month.
    /// </summary>
    public class KeyedList<TKey, T> : List<T>
    {
        public KeyedList(TKey key)
        {
            Key = key;
        }

        public KeyedList(TKey key, IEnumerable<T> items) : base(items)
        {
            Key = key;
        }

        public TKey Key { get; }
    }

    /// <summary>
    /// An observable group whose key can change after it is built, with notification.
    /// </summary>
    public class ObservableKeyedList<TKey, T> : ObservableCollection<T>
    {
        private TKey _key;

        public ObservableKeyedList(TKey key, IEnumerable<T> items) : base(items)
        {
            _key = key;
        }

        public TKey Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Key)));
            }
        }
    }
}
