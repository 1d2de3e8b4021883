/*
 * Lists the tools at the device's location for a locker hub, plus the tools waiting in drop-off
 * compartments. The constructor runs a first Refresh and creates DeviceStatus, whose callback
 * refreshes again. It also subscribes to service reconnects and completed tip processes, which
 * force Refresh(true). BuildToolsList copies the base list into ToolInventory, then appends the
 * drop-off entries fetched from the service. RefreshSpecialHandler recomputes the stats and
 * reports to the owner through the callback. Tool updates from the database replace entries in
 * both ToolInventory and Tools, so the two collections stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.Verifications;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Wcf.Extensions;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    public class LockerHubToolListVM : AbstractToolInventoryListVM<IToolDisplay>,
        ILockerHubToolListVM
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly Action<bool> mToolListUpdatedCallback;
        private readonly Func<bool> mContainsDropOffCompartments;

        public LockerHubToolListVM(
            IDeviceInfo info,
            Action<bool> toolListUpdatedCallback,
            Func<bool> containsDropOffCompartments)
            : base(info, info.SessionEmployee /*Employee*/, info.DeviceLocation.Id /*FilteredLocationId*/, true /*ShowCurrentUser*/)
        {
            mDeviceInfo = info;
            mToolListUpdatedCallback = toolListUpdatedCallback;
            mContainsDropOffCompartments = containsDropOffCompartments;

            // Runs before DeviceStatus is assigned, so anything reached from this refresh sees
            // DeviceStatus as null.
            Refresh();

            DeviceStatus = new DeviceStatusVM(mDeviceInfo,
                () => true,
                ConditionLocations.LockerHubDeviceStatus,
                () => Refresh());

            mDeviceInfo.EventManager.GetEvent<ServiceConnectionStatusUpdatedEvent>().Subscribe(OnServiceConnectionStatusUpdated, ThreadOption.BackgroundThread, true);
            mDeviceInfo.EventManager.GetEvent<Events.TipProcessTransitionEvent>().Subscribe(OnTipProcessTransition, ThreadOption.BackgroundThread, true);
        }

        public ToolDisplayCache ToolDisplayCache => mToolDisplayCache;
        public override string PrimaryHeader => ToolDisplayCache.PrimaryHeaderGetter();
        public ObservableCollectionRange<ToolDisplay> ToolInventory { get; } = new ObservableCollectionRange<ToolDisplay>();
        public List<(WcfToolInProcess ToolInProcess, IDropOffToolDisplay ToolDisplay)> ToolsInProcess { get; private set; }

        /// <summary>
        /// A disconnect is ignored; only a reconnect forces a full refresh.
        /// </summary>
        private void OnServiceConnectionStatusUpdated(bool isConnected)
        {
            if (!isConnected)
                return;

            Refresh(true);
        }
        
        protected override void RefreshSpecialHandler(bool listRebuilt)
        {
            // The needs-verification count is passed as a delegate, so it is evaluated against
            // ToolInventory as it stands when the stats read it. When DeviceStatus is null, null
            // == false yields false, the same as an alerted device.
            CurrentSelectedStats.Refresh(ToolInventory,
                () => ToolInventory.GetNeedsVerificationForLockerHub().Count(),
                ToolsInProcess,
                DeviceStatus?.IsDeviceStatusAlerted == false);
            // Called before the base handler, passing through whether the list was rebuilt.
            mToolListUpdatedCallback?.Invoke(listRebuilt);
            base.RefreshSpecialHandler(listRebuilt);
        }

        private void OnTipProcessTransition(TipProcessTransitions transitionType)
        {
            if (transitionType.IsComplete())
                Refresh(true);
        }
        
        protected override void BuildToolsList(int filteredLocationId)
        {
            base.BuildToolsList(filteredLocationId);
            
            // Taken before the drop-off entries are appended below, so ToolInventory holds only
            // the base-built displays, with nulls removed.
            ToolInventory.ClearAndAddRange(Tools.Cast<ToolDisplay>().Where(t => t != null).ToList());

            if (mInfo?.ServiceInterface != null)
            {
                try
                {
                    // Without drop-off compartments an empty list is used instead of asking the
                    // service.
                    if (!mContainsDropOffCompartments())
                    {
                        ToolsInProcess = new List<(WcfToolInProcess, IDropOffToolDisplay)>(0);
                    }
                    else
                    {
                        // Entries without a compartment are dropped. When Item2 is null the entry
                        // is built as a personal tool from Item3; otherwise the factory builds a
                        // drop-off tool display. Either way it carries the compartment of Item1.
                        ToolsInProcess = mInfo.ServiceInterface.ToolsInProcessWithToolFilterByLocationId(
                            this.mDeviceInfo.DeviceLocation.Id)
                            .Where(x => x.Item1.Compartment.HasValue)
                            .Select(x => (x.Item1,
                                x.Item2 == null
                                    ? new DropOffPersonalTool(x.Item3, mToolDisplayCache, x.Item1?.Compartment) as IDropOffToolDisplay
                                    : ToolDisplayFactory.CreateDropOffToolDisplay(x.Item2, mToolDisplayCache,
                                        x.Item1?.Compartment)))
                                .ToList();
                    }

                }
                catch (Exception e)
                {
                    // On failure ToolsInProcess keeps the value from the previous build, so the
                    // earlier drop-off entries are appended again.
                    Log.Write(e);
                }
            }

            // Still null when the service interface is absent or the service call failed before
            // any build succeeded.
            if (ToolsInProcess is not null)
                Tools.AddRange(ToolsInProcess.Select(x => x.ToolDisplay).Cast<IToolDisplay>().ToList(), false);
        }

        public override bool FilterTextEnabled => true;

        /// <summary>
        /// The base filter must pass first. Drop-off entries then always show. Other tool displays
        /// go through the shared filter, which is limited to the employee only when ShowCurrentUser
        /// is set.
        /// </summary>
        protected override bool ToolsViewFilter(object item)
        {
            if (!base.ToolsViewFilter(item))
                return false;
            if (item is DropOffToolDisplay)
                return true;
            if (item is AbstractToolDisplay toolDisplay)
                return AbstractToolDisplayListVM.ToolDisplayViewFilter(toolDisplay, ShowCurrentUser ? (int?)Employee.Id : null);
            return true;
        }

        /// <summary>
        /// Releases the status view model and removes the two subscriptions made in the
        /// constructor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DeviceStatus?.Dispose();
            mDeviceInfo.EventManager.GetEvent<ServiceConnectionStatusUpdatedEvent>().Unsubscribe(OnServiceConnectionStatusUpdated);
            mDeviceInfo.EventManager.GetEvent<Events.TipProcessTransitionEvent>().Unsubscribe(OnTipProcessTransition);
        }

        public override int CurrentSelectedStatsHeight => 70;
        public override bool AltSelectedStatsCollapsed => true;
        public DeviceStatusVM DeviceStatus { get; }

        #region ILockerHubToolListVM
        
        /// <summary>
        /// Drop-off entries cannot be edited. Regular tools open the commit overlay for their tool
        /// ID, with errors going to the exception display handler.
        /// </summary>
        protected override void EditInstanceCommandExecute(object selectedItem)
        {
            if (selectedItem is DropOffToolDisplay)
                return;
            if (selectedItem is ToolDisplay toolDisplay)
            {
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolControlHardware_ToolList_Locker_05, mInfo,
                    () => new CommitToolOverlayDeviceVM(mDeviceInfo, mDeviceInfo.SessionEmployee, toolDisplay.ToolInfo.ID).Launch());
            }
        }

        protected override IEnumerable<IToolDisplay> VerificationOnDemandCandidates(int? employeeId)
        {
            // Returns an empty list, so no tool is offered for on-demand verification.
            return new List<ToolDisplay>(0);
        }

        protected override void HandleOnDemandConfirmVerificationRequest()
        {
            throw new NotImplementedException();
        }

        protected override List<IToolDisplay> GetAllToolDisplays(DbConnection dbConnection, ToolDisplayCache cache,
            UserDefinedFieldCacheManager userDefinedFieldCache, int filteredLocationId)
        {
            return AbstractToolDisplayListVM.GetAllToolInventory(dbConnection, cache, userDefinedFieldCache, filteredLocationId).Cast<IToolDisplay>().ToList();
        }

        protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
        {
            // The current-user filter is applied only when ShowCurrentUser is set and the mode
            // allows filtering by user.
            new ToolSearchAtDeviceVM(ToolInventory, mDeviceInfo, mode, ShowCurrentUser && mode.IsCurrentUserFilterable() ? (int?)Employee.Id : null, Employee).Launch();
        }

        /// <summary>
        /// For each ID the old display comes from ToolInventory and the new one from the database
        /// at the current location. A null new display means the tool is no longer found there.
        /// </summary>
        protected override void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced)
        {
            var getter = new ToolDisplayGetter(dbConnection, mToolDisplayCache, mInfo.UserDefinedFieldCache);
            foreach (int toolId in updates)
            {
                var oldTool = ToolInventory.FirstOrDefault(t => t.Id == toolId);
                var newTool = getter.GetByToolIdAndLocationId(toolId, mInfo.CurrentLocation.Id, false);
                ToolUpdateHandler(oldTool, newTool, true, updateWasManuallyForced);
            }
        }

        /// <summary>
        /// Example: if tool 5 is present and newTool is null, it is removed from both collections,
        /// marked deactivated, its callbacks are fired, and it is disposed. If newTool is not null,
        /// the new display is added at the end of both collections instead.
        /// </summary>
        protected virtual void ToolUpdateHandler(ToolDisplay oldTool, ToolDisplay newTool, bool deferListRefresh, bool updateWasManuallyForced)
        {
            // remove old tool display
            if (oldTool != null)
            {
                ToolInventory.Remove(oldTool);
                Tools.Remove(oldTool);

                if (newTool == null)
                {
                    // mark as deactivated
                    oldTool.ToolInfo.Deactivated = true;
                    // Fired before Dispose so listeners still see the deactivated state on a live
                    // display.
                    oldTool.ExecuteChangedCallbacks();
                }
                oldTool.Dispose();
            }

            // create and add new tool display
            if (newTool != null)
            {
                ToolInventory.Add(newTool);
                Tools.Add(newTool);
            }
        }

        #endregion
    }
}
