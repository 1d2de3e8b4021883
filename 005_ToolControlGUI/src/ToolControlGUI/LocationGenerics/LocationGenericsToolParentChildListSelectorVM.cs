/*
 * Offers the active location generics of type ToolParentChild for choosing, loaded once at
 * construction. It reports the choice through a callback on each change, and on request together
 * with a validity flag.
 */
using System;
using System.Linq;
using Common;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.LocationGenerics
{
    /// <summary>
    /// A list of the location generics a kit tool can sit in (generics for tool parent/child use)
    /// </summary>
    public class LocationGenericsToolParentChildListSelectorVM : NotifyPropertyChangedBase, IDisposable
    {
        private readonly Action<WcfLocationGeneric> mSelectionChanged;
        private readonly bool mSelectionRequired;
        private WcfLocationGeneric mSelectedItem;

        public LocationGenericsToolParentChildListSelectorVM(IDisplayManagerInfo info, Action<WcfLocationGeneric> selectionChanged, bool selectionRequired, int? selectedId)
        {
            mSelectionChanged = selectionChanged;
            mSelectionRequired = selectionRequired;
            // The collection is created through the UI thread helper, while the database load
            // below runs on the calling thread.
            Choices = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => new ObservableCollectionRange<WcfLocationGeneric>());
            using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                Choices.AddRange(new LocationGenericDb(dbConnection, false).GetActiveOfType(LocationGenericTypes.ToolParentChild));
            }
            // Set through the field so no callback fires during construction; a null or unmatched
            // id leaves nothing selected.
            mSelectedItem = Choices.FirstOrDefault(g => g.Id == selectedId);
        }

        public ObservableCollectionRange<WcfLocationGeneric> Choices { get; }

        public WcfLocationGeneric SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                if (mSelectedItem != value)
                {
                    mSelectedItem = value;
                    OnPropertyChanged();
                    // Invoked after the property notification, and only when a different instance
                    // is chosen.
                    mSelectionChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Gives the selected generic (null for none) and whether it is a valid choice
        /// </summary>
        public void GetCurrentSelection(Action<WcfLocationGeneric, bool> callback)
        {
            // For example, with selectionRequired true and nothing selected, the callback gets
            // null and false and a log line is written; without the requirement it gets null and
            // true.
            bool isValid = mSelectedItem != null || !mSelectionRequired;
            if (!isValid)
            {
                Log.Write("No location selected");
            }
            callback(mSelectedItem, isValid);
        }

        public void Dispose()
        {
        }
    }
}
