using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Common
{
    /// <summary>
    /// An observable collection that takes many items in one change and tells its views once.
    /// </summary>
    public class ObservableCollectionRangeBase<T> : ObservableCollection<T>
    {
        public ObservableCollectionRangeBase()
        {
        }

        public ObservableCollectionRangeBase(IEnumerable<T> items)
            : base(items)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            ModifyCollection(list =>
            {
                foreach (T item in items)
                {
                    list.Add(item);
                }
            }, true);
        }

        public void ClearAndAddRange(IEnumerable<T> items)
        {
            ModifyCollection(list =>
            {
                list.Clear();
                foreach (T item in items)
                {
                    list.Add(item);
                }
            }, true);
        }

        /// <summary>
        /// Changes the items without a notice for each; with notifyReset the views are told to read them all again.
        /// </summary>
        public virtual void ModifyCollection(Action<IList<T>> modify, bool notifyReset)
        {
            CheckReentrancy();
            modify(Items);
            if (notifyReset)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public virtual void RefreshSingleItem(int index, T oldItem, T newItem)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem, index));
        }
    }
}
