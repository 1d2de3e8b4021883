/*
 * Filters grid rows by free text. FilterPredicate joins the values of a row's readable public
 * scalar properties and asks the MultiTermFilter whether they match FilterText. Changing the text
 * refreshes the filter, notifies the binding and calls OnFilterRefresh so the subclass can reapply
 * the predicate.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common;

namespace ToolControlGUI.Shared
{
    public abstract class AbstractFilteredDataGridColumns : NotifyPropertyChangedBase, IFilteredDataGridColumns, IDisposable
    {
        /// <summary>
        /// Shared by all instances: each row type's columns are found by reflection once and then
        /// reused.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> mColumnProperties = new ConcurrentDictionary<Type, PropertyInfo[]>();
        private readonly MultiTermFilter mFilter = new MultiTermFilter(null);
        protected IDisplayManagerInfo mInfo;

        protected AbstractFilteredDataGridColumns(IDisplayManagerInfo info)
        {
            mInfo = info;
            FilterPredicate = IsFilterMatch;
        }

        public virtual bool IsFilterVisible => true;

        public string FilterText
        {
            get { return mFilter.FilterText; }
            set
            {
                // Setting the same text again does nothing, so no refresh is triggered.
                if (value == mFilter.FilterText)
                {
                    return;
                }
                mFilter.Refresh(value);
                OnPropertyChanged(nameof(FilterText));
                OnFilterRefresh();
            }
        }

        protected Predicate<object> FilterPredicate { get; }

        protected abstract void OnFilterRefresh();

        protected bool DataGridColumnFilterIsActive()
        {
            return mFilter.IsActive;
        }

        protected void ClearDataGridColumnFilters()
        {
            FilterText = string.Empty;
        }

        //  The filters in force, as an export names them
        protected List<string> FilterDisplaysGetter()
        {
            return mFilter.IsActive ? new List<string> { mFilter.FilterText } : new List<string>();
        }

        public virtual void Dispose()
        {
        }

        private bool IsFilterMatch(object item)
        {
            // With no active filter, every row passes, including null; with an active filter, null
            // rows never match.
            if (!mFilter.IsActive)
            {
                return true;
            }
            if (item == null)
            {
                return false;
            }
            // Indexers are left out because they need arguments to read; only property types that
            // IsColumnType accepts are kept.
            PropertyInfo[] columns = mColumnProperties.GetOrAdd(item.GetType(), type => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsColumnType(p.PropertyType)).ToArray());
            // Null and empty values are dropped, so a row with PartNumber "A1", Description
            // "Wrench" and Count 3 is matched against "A1\nWrench\n3".
            string values = string.Join("\n", columns.Select(p => p.GetValue(item)?.ToString()).Where(v => !string.IsNullOrEmpty(v)));
            return mFilter.IsMatch(values);
        }

        private static bool IsColumnType(Type type)
        {
            // Nullable types count as their underlying type, so int? and DateTime? columns are
            // searched too.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(DateTime) || type == typeof(decimal);
        }
    }
}
