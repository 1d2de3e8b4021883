/*
 * Lists the tool instances of the selected master tool at the current location in a filterable,
 * sortable grid view, with commands to add, edit, deactivate and reactivate them. Loading goes
 * through one throttler: its callback queries the database, records the loaded ids, then rebuilds
 * the collection view on the UI thread and carries over the earlier sort. The object editor sets
 * the selection through ChangeSelection or CreateNew. Location, master tool, tool and
 * service-parameter events reload permissions, titles or the list. Dispose unsubscribes those four
 * handlers and disposes the throttler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolInstancesVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI, IDisposable
    {
        /// <summary>
        /// Combined permissions of the current employee at the current location, indexed by a
        /// Permissions value cast to int.
        /// </summary>
        private bool[] mPermissions;
        /// <summary>
        /// Keys are the ids of child locations that are valid tool homes, plus the current location
        /// itself. Deactivate and reactivate look up a tool's home location here.
        /// </summary>
        private Dictionary<int, bool[]> mToolLocationPermissions;
        /// <summary>
        /// Returns whether the kit template has unsaved edits. While it is true, add and edit show
        /// a message and stop.
        /// </summary>
        private readonly Func<bool> mIsKitTemplateEdited;
        /// <summary>
        /// Inventory location of the current device, or null when no device record is found. It is
        /// passed to the add manager and to the change updaters.
        /// </summary>
        private readonly int? mLocalLocationId;
        private bool mShowDeactivated;
        private CollectionViewSource mToolInstanceCollection;
        /// <summary>
        /// -1 means no master tool is selected, which also disables the add command.
        /// </summary>
        private int mSelectedId;
        private string mUserDefinedField01Title;
        private string mUserDefinedField02Title;
        /// <summary>
        /// Created on the first RefreshDisplay call and reused afterwards. Dispose disposes it and
        /// sets it to null.
        /// </summary>
        private Common.Throttler mRefreshThrottler;
        /// <summary>
        /// Ids of the instances in the latest load. Each load replaces the whole list instead of
        /// changing it, and OnToolUpdate reads it to decide whether to reload.
        /// </summary>
        private List<int> mToolInstanceIds = new List<int>(0);

        public bool ShowDeactivated
        {
            get { return mShowDeactivated; }
            set
            {
                // Only a real change triggers a reload, because each reload queries the database.
                if (mShowDeactivated != value)
                {
                    mShowDeactivated = value;
                    OnPropertyChanged("ShowDeactivated");
                    // Requests an immediate refresh on a background task with exception logging,
                    // so the setter does not wait for it.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => RefreshDisplay(true));
                }
            }
        }

        public ICommand AddInstanceCommand { get; }
        public ICommand EditInstanceCommand { get; }
        public ICommand DeactivateInstanceCommand { get; }
        public ICommand ReactivateInstanceCommand { get; }

        public MasterToolInstancesVM(IDisplayManagerInfo info, Func<bool> isKitTemplateEdited)
            : base(info)
        {
            mIsKitTemplateEdited = isKitTemplateEdited;
            LoadPermissions();
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                // If no device record exists for this device, the null-conditional leaves
                // mLocalLocationId null.
                mLocalLocationId = new WcfDeviceGetter(con, null, null).GetForCurrentDevice()?.InventoryLocationId;
            }
            // The first refresh therefore queries with master tool id -1.
            mSelectedId = -1;
            RefreshDisplay(true);

            // These handlers are delivered on a background thread, which is why the refresh
            // callback moves its view changes onto the UI thread.
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdate, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdate, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdate, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersUpdated, ThreadOption.BackgroundThread, true);

            LoadUserDefinedFieldTitles();

            // Each command's parameter is cast to ToolDisplay, except for add, which works on the
            // selected master tool instead.
            AddInstanceCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.MasterToolInstancesAddInstance, HandlerType.Overlay, true)
            {
                CanExecuteDelegate = x => AddInstanceCommandCanExecute(),
                ExecuteDelegate = x => AddInstanceCommandExecute()
            };
            EditInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInstancesEditInstance, HandlerType.Overlay, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => EditInstanceCommandExecute((ToolDisplay)x)
            };
            DeactivateInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInstancesDeactivateInstance, HandlerType.Overlay, true)
            {
                CanExecuteDelegate = x => DeactivateInstanceCommandCanExecute((ToolDisplay)x),
                ExecuteDelegate = x => DeactivateInstanceCommandExecute((ToolDisplay)x)
            };
            ReactivateInstanceCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.MasterToolInstancesReactivateInstance, HandlerType.Overlay, true)
            {
                CanExecuteDelegate = x => ReactivateInstanceCommandCanExecute((ToolDisplay)x),
                ExecuteDelegate = x => ReactivateInstanceCommandExecute((ToolDisplay)x)
            };
        }

        private void OnServiceParametersUpdated(WcfServiceParameters update)
        {
            // Titles change only when at least one is non-null, but both are then assigned. For
            // example, an update with title 01 set and title 02 null clears title 02.
            if (update.UserDefinedFieldTitleTool01 != null || update.UserDefinedFieldTitleTool02 != null)
            {
                UserDefinedField01Title = update.UserDefinedFieldTitleTool01;
                UserDefinedField02Title = update.UserDefinedFieldTitleTool02;
            }
        }

        private bool AddInstanceCommandCanExecute()
        {
            // Requires a selection and edit-info permission at the current location.
            return mSelectedId != -1 && mPermissions[(int)Permissions.ToolCanEditInfo];
        }

        public void AddInstanceCommandExecute()
        {
            if (mIsKitTemplateEdited())
            {
                new MessageOverlayVM(GUIStrings.SaveChangesFirst + ": " + GUIStrings.Kit, mInfo, null, 0, false, false).Launch();
                return;
            }
            // Passes the selected master tool id, the current location id and the device's
            // location. The manager instance is not kept.
            new ToolInstanceAddManager(mInfo, mSelectedId, mInfo.CurrentLocation.Id, mLocalLocationId);
        }

        private void EditInstanceCommandExecute(ToolDisplay tool)
        {
            if (mIsKitTemplateEdited())
            {
                new MessageOverlayVM(GUIStrings.SaveChangesFirst + ": " + GUIStrings.Kit, mInfo, null, 0, false, false).Launch();
                return;
            }
            // Opens the commit overlay for this instance under the current employee.
            new CommitToolOverlayVM(mInfo, mInfo.CurrentEmployee, tool.Id, false, false, null).Launch();
        }

        private bool DeactivateInstanceCommandCanExecute(ToolDisplay tool)
        {
            // For a null tool, `null == false` is false, so the check short-circuits before any
            // member access. The tool must be active, must not be in a pocket (PocketID without a
            // value) and must pass the location permission check.
            return tool?.ToolInfo.Deactivated == false
                && !tool.ToolInfo.PocketID.HasValue
                && CanUserDeactivateReactivate(tool);
        }

        private bool CanUserDeactivateReactivate(ToolDisplay tool)
        {
            bool[] permissions = null;
            // A null map yields null, and `?? false` turns that into false. The tool's home
            // location must be a key in the map and must grant edit-info permission. Kit tools are
            // always refused.
            return (mToolLocationPermissions?.TryGetValue(tool.ToolInfo.HomeLocationID, out permissions) ?? false)
                && permissions != null
                && permissions[(int)Permissions.ToolCanEditInfo]
                && tool.MasterTool.IssueBehavior != IssueBehavior.Kit;
        }

        private void DeactivateInstanceCommandExecute(ToolDisplay tool)
        {
            // Asks for confirmation. The answer reaches DeleteIfTrue through an error handler for
            // this condition location.
            new DialogOverlayVM(GUIStrings.AreYouSureDeleteSelectedItem, mInfo,
                mInfo.ErrorHandlerFactory.Get<bool>(ans => DeleteIfTrue(ans, tool), ConditionLocations.MasterToolInstancesDeleteConfirm, HandlerType.Overlay),
                0, false, 28d).Launch();
        }

        private void DeleteIfTrue(bool answer, ToolDisplay tool)
        {
            Common.Log.Write(string.Format("Input: answer {0}", answer));
            if (!answer)
            {
                return;
            }

            // Instances homed in a vending machine are scrapped through ToolScrapGuiUpdater
            // instead of being marked deactivated.
            if (tool.HomeLocation.LocationType == LocationTypes.VendingMachine)
            {
                new ToolScrapGuiUpdater(new List<int> { tool.ToolInfo.ID }).Execute(mInfo);
                return;
            }

            // Copies the tool with Deactivated set to true. Only the tool argument of the update
            // is non-null.
            var deactivatedTool = new WcfTool(tool.ToolInfo) { Deactivated = true };
            var updates = new List<WcfToolChangeUpdate>
            {
                new WcfToolChangeUpdate(tool.ToolInfo.ID, deactivatedTool, null, null, null, null, null, null, null, null)
            };
            // The kit-children check runs on the same list before the update is executed.
            // Reactivation skips this step and passes a single update.
            ToolChangeUpdaterFactory.CheckUpdatesForDeactivatingKitChildren(mInfo, updates);
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, updates, tool.ToolInfo.DeviceLocationID, mLocalLocationId);
        }

        private bool ReactivateInstanceCommandCanExecute(ToolDisplay tool)
        {
            // A null tool gives false.
            return tool?.ToolInfo.Deactivated == true && CanUserDeactivateReactivate(tool);
        }

        private void ReactivateInstanceCommandExecute(ToolDisplay tool)
        {
            var reactivatedTool = new WcfTool(tool.ToolInfo) { Deactivated = false };
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo,
                new WcfToolChangeUpdate(tool.Id, reactivatedTool, null, null, null, null, null, null, null, null),
                tool.ToolInfo.DeviceLocationID, mLocalLocationId);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdate);
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdate);
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdate);
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersUpdated);
            mRefreshThrottler?.Dispose();
            mRefreshThrottler = null;
            base.Dispose();
        }

        private void OnCurrentLocationUpdate(WcfLocation location)
        {
            // Both permission fields depend on the current location, so they are reloaded before
            // the immediate refresh.
            LoadPermissions();
            RefreshDisplay(true);
        }

        /// <summary>
        /// Item1 holds the ids of changed master tools, and Item2 is ignored. A reload happens only
        /// when the selected master tool is among them, and it is non-immediate, so it goes through
        /// the throttler.
        /// </summary>
        private void OnMasterToolUpdate((List<int>, List<int>) update)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.MasterToolInstancesMasterToolUpdate, mInfo, () =>
            {
                if (update.Item1 != null && update.Item1.Contains(mSelectedId))
                {
                    RefreshDisplay(false);
                }
            }, null);
        }

        private void OnToolUpdate(List<int> toolIds)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.MasterToolInstancesToolUpdate, mInfo, () =>
            {
                // Reads the field once so the check uses one list even if a load replaces the
                // field meanwhile.
                var instanceIds = mToolInstanceIds;
                if (instanceIds != null && toolIds != null && toolIds.Any(tId => instanceIds.Contains(tId)))
                {
                    RefreshDisplay(false);
                }
            }, null);
        }

        /// <summary>
        /// Replaced by a new view on every load. Bindings learn of it through the
        /// "ToolInstanceView" property change.
        /// </summary>
        public ICollectionView ToolInstanceView { get; private set; }

        public event Action Changed;
        public event Action ConflictingUpdate;

        public string UserDefinedField01Title
        {
            get { return mUserDefinedField01Title; }
            set
            {
                mUserDefinedField01Title = value;
                OnPropertyChanged("UserDefinedField01Title");
            }
        }

        public string UserDefinedField02Title
        {
            get { return mUserDefinedField02Title; }
            set
            {
                mUserDefinedField02Title = value;
                OnPropertyChanged("UserDefinedField02Title");
            }
        }

        private void LoadUserDefinedFieldTitles()
        {
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                var titles = new ServiceParametersDb(con).GetUserDefinedFieldTitles();
                // Index 0 is the title for field 01, and index 1 the title for field 02.
                UserDefinedField01Title = titles[0];
                UserDefinedField02Title = titles[1];
            }
        }

        private void LoadPermissions()
        {
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                var profileDb = new ProfileDb(con, false);
                mPermissions = profileDb.GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, mInfo.CurrentLocation.Id);
                // Runs a separate permissions query for each child location that is a valid tool
                // home.
                mToolLocationPermissions = new LocationTreeDb(con)
                    .GetListOfChildrenIds(mInfo.CurrentLocation.Id, t => t.IsValidToolHome())
                    .ToDictionary(id => id, id => profileDb.GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, id));
                // The current location shares the mPermissions array. Add needs the children list
                // not to already contain this id.
                mToolLocationPermissions.Add(mInfo.CurrentLocation.Id, mPermissions);
            }
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            // The permissions argument is not used here. Only the selection changes before an
            // immediate refresh.
            mSelectedId = id;
            RefreshDisplay(true);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // Clears the selection, so the list is queried with -1 and add is disabled.
            mSelectedId = -1;
            RefreshDisplay(true);
        }

        private void RefreshDisplay(bool immediate = false)
        {
            // Only one throttler exists for the lifetime of the object. Its callback reads
            // mSelectedId and ShowDeactivated when it runs, not when the refresh is requested.
            if (mRefreshThrottler == null)
            {
                mRefreshThrottler = new Common.Throttler(() =>
                {
                    List<ToolDisplay> items;
                    // Takes a snapshot so the whole query uses one selection, even if the
                    // selection changes meanwhile.
                    var selectedId = mSelectedId;
                    using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        con.Open();
                        items = new ToolDisplayGetter(con, mInfo.UserDefinedFieldCache)
                            .FilterByMasterToolIdAndLocationId(selectedId, mInfo.CurrentLocation?.Id ?? -1, ShowDeactivated);
                    }
                    // Updated on the callback's thread before the UI rebuild, so OnToolUpdate sees
                    // the new ids as soon as the query finishes.
                    mToolInstanceIds = items.Select(t => t.Id).ToList();

                    // CollectionViewSource and its view are created on the UI thread.
                    ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                    {
                        // This is null only when no view exists yet, that is, on the first load,
                        // which then gets HomeLocationPath ascending. Later loads carry over only
                        // the first sort description.
                        SortDescription? previousSort = ToolInstanceView?.SortDescriptions.FirstOrDefault();
                        mToolInstanceCollection = new CollectionViewSource { Source = items };
                        ToolInstanceView = mToolInstanceCollection.View;
                        // Column filtering from the base class applies to every rebuilt view.
                        ToolInstanceView.Filter = FilterPredicate;
                        OnPropertyChanged("ToolInstanceView");
                        if (previousSort.HasValue)
                        {
                            ToolInstanceView.SortDescriptions.Add(previousSort.Value);
                            return;
                        }
                        ToolInstanceView.SortDescriptions.Add(new SortDescription("HomeLocationPath", ListSortDirection.Ascending));
                    });
                }, 5000);
            }
            // Event-driven reloads pass false and user or selection changes pass true. Both go
            // through the throttler, which was created with 5000.
            mRefreshThrottler.RequestAction(immediate);
        }

        protected override void OnFilterRefresh()
        {
            // Called when a column filter changes. It re-evaluates the existing view on the UI
            // thread without querying the database again.
            ToolControlOperations.BaseThreadHelper.RefreshOnUIThread(ToolInstanceView, true, null);
        }
    }
}
