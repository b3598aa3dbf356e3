/*
 * Observable list of log lines whose subscribers are told about changes through one Reset
 * notification instead of per-item events.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SyviZa.ViewModel
{
    public class LogCollection : ObservableCollection<LogLine>
    {
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        public void NotifyCollectionChanged()
        {
            if (CollectionChanged != null)
            {
                CollectionChanged.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void ReplaceAll(IEnumerable<LogLine> items)
        {
            // Handlers are detached during Clear and the Add loop, so subscribers get a single
            // Reset after all items are in.
            var temp = CollectionChanged;
            CollectionChanged = null;
            Clear();
            foreach (var item in items)
            {
                Add(item);
            }
            CollectionChanged = temp;
            NotifyCollectionChanged();
        }
    }
}
