/*
 * Base for admin manager screens. It loads the objects a subclass says the employee may see,
 * sorted by display name, and shows them through a view filtered by deactivated state and
 * multi-term search text. The selection goes to the config's details editor, whose IsChanged is
 * relayed and enables save and cancel. Save and delete/restore take an updater from the editor,
 * which is validated, sent to the service and applied locally. When the config's object update
 * event fires with an id, that one item is reloaded and replaced. Dispose unsubscribes and
 * disposes the editor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    //  A manager screen: the list of objects the employee may see, a search, and the editor of the selected one
    public abstract class BaseDisplayManager : NotifyPropertyChangedBase, IDisposable, IBasicScreenNavigation, IAdminTabItem
    {
        protected readonly IDisplayManagerInfo mInfo;
        protected readonly AdminDisplayManagerConfig mConfig;
        protected MultiTermFilter mMultiFilter = new MultiTermFilter(null);
        protected int mSelectedFilterChoiceIndex;
        private IScreenObject mSelectedScreenObject;
        private bool mShowDeactivated;
        private string mFilterText;

        protected BaseDisplayManager(IDisplayManagerInfo info, AdminDisplayManagerConfig config,
            ConditionLocations createLocation, ConditionLocations saveLocation, ConditionLocations deleteLocation,
            ConditionLocations selectionLocation, ConditionLocations cancelLocation, ConditionLocations refreshLocation,
            ConditionLocations? importLocation = null, bool supportsImport = false)
        {
            mInfo = info;
            mConfig = config;
            // Import is offered only when it is asked for and an import location is given.
            SupportsImport = supportsImport && importLocation.HasValue;
            FilterDropDownChoices = config.FilterChoices ?? new List<string>();
            CollectionItems = new ObservableCollection<IScreenObject>();
            // The filter sits on the collection's default view, so every binding that uses that
            // view is filtered.
            ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(CollectionItems);
            ScreenObjectCollectionView.Filter = DefaultFilter;

            var commands = info.CommandFactory;
            // CanAdd() is evaluated once, here, and its value is passed in, so signing in or out
            // later does not change whether adding is allowed.
            AddCommand = commands.Create(p => ExecuteAdd(), createLocation, HandlerType.Standard, true, CanAdd());
            SaveCommand = commands.Create(p => ExecuteSave(), this, x => x.IsChanged, changed => changed, saveLocation, HandlerType.Standard, true);
            // Enabled only with a selection, a config that supports deactivation and an editor
            // that allows adding and removing the selected item.
            DeleteRestoreCommand = commands.Create(p => ExecuteDeleteOrRestore(), this, x => x.SelectedScreenObject,
                selected => selected != null && SupportsDeactivate && DetailsControl?.CanAddRemoveSelectedItem() == true, deleteLocation, HandlerType.Standard, true);
            CancelCommand = commands.Create(p => ExecuteCancel(), this, x => x.IsChanged, changed => changed, cancelLocation, HandlerType.Standard, true);
            RefreshCommand = commands.Create(p => RefreshCollection(), refreshLocation, HandlerType.Standard);
            // It watches IsChanged, but whether it is enabled comes from CanExecuteImport, which
            // is false unless overridden. Without an import location it uses the refresh location.
            ImportCommand = commands.Create(p => ExecuteImport(), this, x => x.IsChanged, changed => CanExecuteImport(), importLocation ?? refreshLocation, HandlerType.Standard, true);
            SelectionLocation = selectionLocation;

            if (DetailsControl != null)
            {
                DetailsControl.PropertyChanged += OnDetailsControlPropertyChanged;
            }
            // OnItemUpdated is delivered on the UI thread.
            config.ObjectUpdateEvent?.Subscribe(OnItemUpdated, ThreadOption.UIThread);
            // This calls the subclass's GetAllVisibleToCurrentEmployee before the subclass
            // constructor body runs, so that override sees only what was set before it.
            RefreshCollection();
        }

        protected BaseDisplayManager(IDisplayManagerInfo info, AdminDisplayManagerConfig config,
            ConditionLocations selectionLocation, ConditionLocations addLocation, ConditionLocations copyLocation,
            ConditionLocations refreshLocation, ConditionLocations deleteLocation, ConditionLocations importLocation,
            ConditionLocations filterLocation, bool supportsImport)
            : this(info, config, addLocation, addLocation, deleteLocation, selectionLocation, selectionLocation, refreshLocation, (ConditionLocations?)importLocation, supportsImport)
        {
        }

        public AbstractMainEditorVM DetailsControl => mConfig.DetailsControl;
        public bool SupportsDeactivate => mConfig.SupportsDeactivate;
        public bool SupportsImport { get; }
        public ConditionLocations SelectionLocation { get; }
        public List<string> FilterDropDownChoices { get; }
        public ObservableCollection<IScreenObject> CollectionItems { get; }
        public ICollectionView ScreenObjectCollectionView { get; }
        /// <summary>
        /// False when the config has no editor.
        /// </summary>
        public bool IsChanged => DetailsControl?.IsChanged ?? false;
        public bool IsSelected { get; set; }
        public bool IsFiltered => !string.IsNullOrEmpty(mFilterText);

        public ICommand AddCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand DeleteRestoreCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand ImportCommand { get; }

        protected abstract List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection);
        protected abstract IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId);

        public IScreenObject SelectedScreenObject
        {
            get => mSelectedScreenObject;
            // The editor is given the new selection before PropertyChanged is raised, all through
            // ThreadHelper on the UI thread.
            set => ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mSelectedScreenObject = value;
                DetailsControl?.ChangeSelection(value);
                OnPropertyChanged(nameof(SelectedScreenObject));
            });
        }

        public bool ShowDeactivated
        {
            get => mShowDeactivated;
            set
            {
                mShowDeactivated = value;
                OnPropertyChanged(nameof(ShowDeactivated));
                ScreenObjectCollectionView.Refresh();
                // A selection the view now hides is cleared, which also clears the editor. For
                // example, with an active object selected, turning ShowDeactivated on hides it and
                // empties the editor.
                if (mSelectedScreenObject != null && !ScreenObjectCollectionView.Filter(mSelectedScreenObject))
                {
                    SelectedScreenObject = null;
                }
            }
        }

        public string FilterText
        {
            get => mFilterText;
            set
            {
                mFilterText = value;
                // The search terms are updated before the view is refreshed, so the refresh uses
                // them.
                mMultiFilter.Refresh(value);
                OnPropertyChanged(nameof(FilterText));
                ScreenObjectCollectionView.Refresh();
            }
        }

        public int SelectedFilterChoiceIndex
        {
            get => mSelectedFilterChoiceIndex;
            set
            {
                mSelectedFilterChoiceIndex = value;
                OnPropertyChanged(nameof(SelectedFilterChoiceIndex));
                FilterChoiceIndexChanged(value);
            }
        }

        protected virtual void FilterChoiceIndexChanged(int newIndex)
        {
            ThreadHelper.RefreshOnUIThread(ScreenObjectCollectionView);
        }

        protected virtual bool CanExecuteImport()
        {
            return false;
        }

        protected virtual void ExecuteImport()
        {
        }

        public void RefreshCollection()
        {
            List<IScreenObject> items;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // The objects are read and the connection closed before the UI collection is
                // touched.
                items = GetAllVisibleToCurrentEmployee(dbConnection);
            }
            CollectionItems.Clear();
            foreach (var item in items.OrderBy(x => x.DisplayName))
            {
                CollectionItems.Add(item);
            }
            OnCollectionItemsChanged();
        }

        protected virtual void OnCollectionItemsChanged()
        {
        }

        protected void OnItemUpdated(int itemId)
        {
            IScreenObject item;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // Null when the object is gone or no longer visible; in that case the old entry is
                // only removed.
                item = GetItemFromDb(dbConnection, itemId);
            }
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                var old = CollectionItems.FirstOrDefault(x => x.Id == itemId);
                var wasSelected = old != null && old == mSelectedScreenObject;
                if (old != null)
                {
                    CollectionItems.Remove(old);
                }
                if (item != null)
                {
                    // Appended at the end, so the list is not re-sorted until the next
                    // RefreshCollection.
                    CollectionItems.Add(item);
                }
                OnCollectionItemsChanged();
                // Selects the item again when it was selected. It is also selected when the editor
                // was making a new item, so a newly saved object becomes the selection as soon as
                // it arrives.
                if (wasSelected || (item != null && DetailsControl?.IsNew == true))
                {
                    SelectedScreenObject = item;
                }
            });
        }

        public virtual void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            Log.Write(hotLink.LogInfo());
            var item = CollectionItems.FirstOrDefault(x => x.Id == hotLink.Id);
            if (item == null)
            {
                return;
            }
            // Only the search text is cleared; an item hidden by the deactivated setting stays
            // hidden.
            FilterText = null;
            SelectedScreenObject = item;
        }

        //  The deactivated objects with Show deactivated, the others without it (an object that cannot be deactivated is never one)
        private bool DefaultFilter(object item)
        {
            // A null filter value is matched as an empty string.
            return item is IScreenObject screenObject && ((screenObject as IActiveScreenObject)?.Deactivated ?? false) == ShowDeactivated
                && mMultiFilter.IsMatch(FilterValue(screenObject) ?? string.Empty);
        }

        //  What the search text is matched against, by the filter choice
        protected virtual string FilterValue(IScreenObject item)
        {
            return item.DisplayName;
        }

        private bool CanAdd()
        {
            if (!mConfig.SupportsAdd || mInfo.CurrentEmployee == null || mInfo.CurrentLocation == null)
            {
                return false;
            }
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // Checked at the current location, which after Login is the root location.
                return new LocationTreeDb(dbConnection).PermissionCheck(mInfo.CurrentEmployee.Id, mInfo.CurrentLocation.Id, mConfig.AddPermission);
            }
        }

        private void ExecuteAdd()
        {
            DetailsControl.CreateNewItem(created =>
            {
                if (created)
                {
                    // Sets the field and raises the event without the setter, so the editor's
                    // ChangeSelection is not called; that call would end the new item by clearing
                    // IsNew.
                    mSelectedScreenObject = null;
                    OnPropertyChanged(nameof(SelectedScreenObject));
                }
            }, mSelectedScreenObject?.Id);
        }

        private void ExecuteSave()
        {
            DetailsControl.GetUpdate(RunUpdate);
        }

        public bool SaveChanges()
        {
            ExecuteSave();
            // Reports IsChanged as it stands when ExecuteSave returns.
            return !IsChanged;
        }

        public void ClearChanges()
        {
            ExecuteCancel();
        }

        public void ClearFilters()
        {
            FilterText = null;
        }

        private void ExecuteDeleteOrRestore()
        {
            // ShowDeactivated is passed as restore, so in the deactivated view the action restores
            // the selected object.
            RunUpdate(DetailsControl.GetUpdateForDeleteOrRestore(ShowDeactivated));
        }

        private void RunUpdate(IGuiUpdaterManager updater)
        {
            // A null updater means there is nothing to send.
            if (updater == null)
            {
                return;
            }
            Log.Write($"Sending update {updater.GetUpdateType()}");
            // Validation runs before sending. IsChanged is cleared only after the update has been
            // sent and applied locally, so an exception on the way leaves the edits marked
            // changed.
            updater.ValidateUpdate(mInfo);
            updater.SendUpdateToService(mInfo);
            updater.ManageUpdate(new LogInfo(mInfo.DbConnectionString, -1, DateTime.UtcNow), mInfo.EventManager, false);
            DetailsControl.IsChanged = false;
        }

        private void ExecuteCancel()
        {
            // Cancelling a new item clears the selection, which resets the editor and IsNew. For
            // an existing object, the editor reloads its selection.
            if (DetailsControl.IsNew)
            {
                SelectedScreenObject = null;
            }
            else
            {
                DetailsControl.ClearChanges();
            }
        }

        private void OnDetailsControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AbstractMainEditorVM.IsChanged))
            {
                // Relays the editor's IsChanged, which the save and cancel commands watch.
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        public virtual void Dispose()
        {
            // Unsubscribes before the editor is disposed, so no update reaches a disposed editor.
            mConfig.ObjectUpdateEvent?.Unsubscribe(OnItemUpdated);
            if (DetailsControl != null)
            {
                DetailsControl.PropertyChanged -= OnDetailsControlPropertyChanged;
                DetailsControl.Dispose();
            }
        }
    }
}
