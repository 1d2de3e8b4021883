/*
 * Keeps one location's tool list for a view model, with a filtered collection view bound to it.
 * The constructor ties the default view of Tools to the overridable ToolsViewFilter and subscribes
 * to ToolUpdateEvent on the UI thread; Dispose unsubscribes. Refresh either rebuilds Tools from a
 * fresh connection and a new ToolDisplayCache, or only runs the filter again. Tool updates go
 * through the subclass's ToolUpdateHandler and are followed by a filter-only refresh. Subclasses
 * decide how displays are read and updated and what the edit, search and verification actions do.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlOperations;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  The tools at a location as a device lists them: read from the database, kept up to date by the tool
    //  updates, filtered to the current user's tools or all of them
    public abstract class AbstractToolInventoryListVM<T> : NotifyPropertyChangedBase, IAbstractToolInventoryListVM, IDisposable
        where T : class, IToolDisplay
    {
        protected readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Replaced on each rebuild. It is null until the first BuildToolsList, which makes
        /// PrimaryHeader null and makes Refresh rebuild even when it was asked only to filter
        /// again.
        /// </summary>
        protected ToolDisplayCache mToolDisplayCache;
        private bool mShowCurrentUser;

        protected AbstractToolInventoryListVM(IDisplayManagerInfo info, WcfEmployee employee, int filteredLocationId, bool showCurrentUser)
        {
            mInfo = info;
            Employee = employee;
            FilteredLocationId = filteredLocationId;
            mShowCurrentUser = showCurrentUser;
            // Tools is get-only and is only cleared and refilled, so this view tracks the same
            // collection for the object's whole life.
            ToolsView = CollectionViewSource.GetDefaultView(Tools);
            ToolsView.Filter = ToolsViewFilter;
            ToggleCurrentUserAllUsersCommand = new SimpleCommand { ExecuteDelegate = p => ShowCurrentUser = !ShowCurrentUser };
            EditInstanceCommand = new SimpleCommand { ExecuteDelegate = EditInstanceCommandExecute };
            SearchCommand = new SimpleCommand { ExecuteDelegate = p => LaunchToolSearchVM(FilterInventoryPreActivateModes.NONE) };
            DeviceStatusCommand = new SimpleCommand { ExecuteDelegate = p => LaunchDeviceStatus() };
            // The handler runs on the UI thread because it changes Tools, which the view is bound
            // to; the subscription lasts until Dispose.
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolsUpdated, ThreadOption.UIThread, true);
        }

        public virtual WcfEmployee Employee { get; }
        public int FilteredLocationId { get; }
        public ObservableCollectionRange<T> Tools { get; } = new ObservableCollectionRange<T>();
        public ICollectionView ToolsView { get; }
        public ICommand ToggleCurrentUserAllUsersCommand { get; }
        public ICommand EditInstanceCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand DeviceStatusCommand { get; }

        public bool ShowCurrentUser
        {
            get => mShowCurrentUser;
            set
            {
                mShowCurrentUser = value;
                OnPropertyChanged();
                // Each set raises the change and filters again, even when the value is unchanged;
                // the filter reads ShowCurrentUser afresh.
                Refresh(false);
            }
        }

        public virtual string PrimaryHeader => mToolDisplayCache?.PrimaryHeaderGetter();
        public virtual bool FilterTextEnabled => false;
        public virtual int CurrentSelectedStatsHeight => 0;
        public ToolListStatsVM CurrentSelectedStats { get; } = new ToolListStatsVM();
        public virtual bool AltSelectedStatsCollapsed => false;

        //  rebuildList: read the tools from the database again, else only filter the list again
        public void Refresh(bool rebuildList = true)
        {
            // Example: Refresh(false) before any build still builds, because mToolDisplayCache is
            // null.
            bool rebuild = rebuildList || mToolDisplayCache == null;
            if (rebuild)
                BuildToolsList(FilteredLocationId);
            ToolsView.RefreshOnUIThread();
            // Subclasses are told whether a rebuild happened, including a rebuild forced by the
            // missing cache.
            RefreshSpecialHandler(rebuild);
        }

        protected virtual void BuildToolsList(int filteredLocationId)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // A new cache is made on each rebuild, on the same open connection that reads the
                // displays.
                mToolDisplayCache = new ToolDisplayCache(conn, mInfo.UserDefinedFieldCache);
                // The field cache is cast with as, so a cache of another type reaches
                // GetAllToolDisplays as null.
                Tools.ClearAndAddRange(GetAllToolDisplays(conn, mToolDisplayCache, mInfo.UserDefinedFieldCache as UserDefinedFieldCacheManager, filteredLocationId));
            }
        }

        private void OnToolsUpdated(List<int> toolIds)
        {
            try
            {
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    // Event-driven updates always pass false for updateWasManuallyForced.
                    ToolUpdateHandler(conn, toolIds, false);
                }
                Refresh(false);
            }
            catch (Exception e)
            {
                // A failure while reading or applying the updates is logged, not rethrown, and the
                // filter-only refresh is skipped.
                Log.Write(e);
            }
        }

        protected virtual bool ToolsViewFilter(object item)
        {
            return item != null;
        }

        protected virtual void RefreshSpecialHandler(bool listRebuilt)
        {
        }

        protected virtual void LaunchDeviceStatus()
        {
            // Does nothing unless the info is a device info whose device has a tool id.
            if (mInfo is IDeviceInfoBase deviceInfo && deviceInfo.Device?.ToolId != null)
            {
                // Opens the editor on the device's own tool, in device-status mode, for the
                // device's current employee.
                new CommitToolOverlayVM(mInfo, deviceInfo.CurrentEmployee, deviceInfo.Device.ToolId, forDeviceStatus: true).Launch();
            }
        }

        protected virtual void HandleOnDemandConfirmVerificationRequest()
        {
        }

        protected abstract List<T> GetAllToolDisplays(DbConnection dbConnection, ToolDisplayCache cache,
            UserDefinedFieldCacheManager userDefinedFieldCache, int filteredLocationId);
        protected abstract void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced);
        protected abstract IEnumerable<T> VerificationOnDemandCandidates(int? employeeId);
        protected abstract void EditInstanceCommandExecute(object selectedItem);
        protected abstract void LaunchToolSearchVM(FilterInventoryPreActivateModes mode);

        public virtual void Dispose()
        {
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolsUpdated);
        }
    }
}
