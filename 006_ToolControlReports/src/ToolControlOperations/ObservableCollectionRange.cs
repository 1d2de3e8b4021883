/*
 * Adds to the range-capable base an optional callback that receives the whole collection after
 * changes. ModifyCollection calls the callback itself only when no reset is asked for. Every event
 * that reaches OnCollectionChanged calls it as well.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Common;

namespace ToolControlOperations
{
    public class ObservableCollectionRange<T> : ObservableCollectionRangeBase<T>
    {
        private readonly Action<IEnumerable<T>> mChanged;

        public ObservableCollectionRange()
        {
        }

        public ObservableCollectionRange(IEnumerable<T> items)
            : base(items)
        {
        }

        /// <summary>
        /// changed is given the items after every change
        /// </summary>
        public ObservableCollectionRange(Action<IEnumerable<T>> changed)
        {
            mChanged = changed;
        }

        /// <summary>
        /// changed is given the items at once and after every change
        /// </summary>
        public ObservableCollectionRange(IEnumerable<T> items, Action<IEnumerable<T>> changed)
            : base(items)
        {
            mChanged = changed;
            // The callback is called once here because the base filled the items before the
            // callback was stored.
            mChanged?.Invoke(this);
        }

        public void AddRange(IEnumerable<T> items, bool notifyReset)
        {
            ModifyCollection(list =>
            {
                foreach (T item in items)
                {
                    // All items are added inside one ModifyCollection call, so the base decides
                    // how the whole range is announced.
                    list.Add(item);
                }
            }, notifyReset);
        }

        public override void ModifyCollection(Action<IList<T>> modify, bool notifyReset)
        {
            base.ModifyCollection(modify, notifyReset);
            if (!notifyReset)
            {
                mChanged?.Invoke(this);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            mChanged?.Invoke(this);
        }
    }
}
