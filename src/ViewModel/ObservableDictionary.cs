using System.Collections.Generic;
using System.ComponentModel;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// An indexer that returns default(TValue) for a missing key instead of throwing. Setting a
    /// value raises PropertyChanged named "Item[]", so WPF bindings like Path=[key] update.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyPropertyChanged
    {
        /// <summary>
        /// This hides the base indexer. Calls made through a Dictionary reference, or through Add
        /// and Remove, raise no event.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                if (!ContainsKey(key))
                {
                    return default(TValue);
                }

                return base[key];
            }

            set
            {
                base[key] = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
