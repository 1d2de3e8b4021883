using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Data.Common;
using System.Windows;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Locations.Out;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
    /// <summary>
    /// This class handles the complexities of deciding what user interface flows
    /// based on device configuration.
    ///
    /// The device may or mayn't bypass the work location selector step.
    /// The work location selector step may or mayn't prompt for a Work Location.
    /// The selected Work Location may or mayn't have a Template.
    /// The selected Work Location Template may or mayn't offer Generic options.
    /// The selected Work Location and/or the Work Location Template Generic may or mayn't prompt for Work Order.
    /// The device may or mayn't prompt for Work Order.
    ///
    /// The (A/V) Out and Restock interfaces need to determine a Work Location.
    /// These interfaces do not support the Work Location Templates or Generics features.
    /// These interfaces do support the out Work Order prompt features.
    /// This class governs those flows in those cases.
    ///
    /// This class handles all supported permetations of the flows.  This class is hard to maintain
    /// however we have done as much as we can to minimize the amount of code paths, and we have 
    /// buried the complexities into this class.
    ///
    /// Account for combinations of work locations, templates, and generic selections.
    /// Account for ad-hoc work order entry instead of Work Orders from the Generic.
    /// Account for devices that always bypass the Work Location Selection flow.
    /// </summary>
    public class WorkLocationSelectManager
    {
        /// <summary>
        /// Basic info for display manager.  This specifies the connection string, the event manager and overlay context.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Speak location names out loud for visually impaired.
        /// </summary>
        private readonly bool mSpeakPromptText;
        /// <summary>
        /// The employee that is driving this interface.
        /// </summary>
        private readonly WcfEmployee mEmployee;
        /// <summary>
        /// Callback when location selection is complete.  This captures the configured required inputs.
        /// Null parameters mean no location selection was made.
        /// </summary>
        private readonly Action<WcfEmployee, int?, WcfLocation, WcfLocationGeneric, string> mCallback;
        /// <summary>
        /// This device's delivery location id.  The database configuration for this device's location
        /// will determine the pick configuration sequence.
        /// </summary>
        private readonly int mDeviceLocationId;
        /// <summary>
        /// The selected work location
        /// </summary>
        private WcfLocation mWorkLocation;
        /// <summary>
        /// The parent location of the selected work location.  This is the node we return back as this 
        ///   device's delivery location.
        /// </summary>
        private int? mWorkLocationParentId;
        /// <summary>
        /// The selected work location in a secondary configuration role.
        /// </summary>
        private WcfLocationGeneric mLocationGeneric;
        /// <summary>
        /// The work order associated with this transaction.  The work order may come from the 
        /// selected work location, the secondary configuration, or an ad-hoc work order entry.
        /// </summary>
        private string mWorkOrder;
        /// <summary>
        /// Time out after this much time with no user interaction per screen select.
        /// </summary>
        private readonly int mInactivityTimeoutSecs;
        /// <summary>
        /// Some situations needs to call WorkLocationSelectManager without this back doors.
        /// Cannot use the:
        ///     - GuiType AlwaysBypassWorkLocationSelection=false
        ///     - Location SuppressWorkLocationPrompt=true
        /// These situations include:
        ///     - User "Change Work Location" feature on the main menu.
        /// </summary>
        private readonly bool mSkipDeviceBypass;
        /// <summary>
        /// Work Order UI Option for supressed prompt entry.  Work order may still be entered via item info.
        /// </summary>
        private WorkOrderUiOptions mWorkOrderUiOption;
        /// <summary>
        /// WCF API used to find the effective configuration for a work location.
        /// </summary>
        private WcfConfigGetter mConfigGetter;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="info">Basic info for display manager.  This specifies the connection string, the event manager and overlay context.</param>
        /// <param name="deviceLocationId">This device's delivery location id.  The database configuration for this device's location will determine the pick configuration sequence.</param>
        /// <param name="employee">The employee that is driving this interface.</param>
        /// <param name="initialLocation">Null does not show a child location that is a work order in the first level of display.  Useful to select different generics from a work location that is a template.</param>
        /// <param name="callback">Callback when location selection is complete.  This captures the configured required inputs.  Null parameters mean no location selection was made.</param>
        /// <param name="speakPromptText">Speak location names out loud for visually impaired.</param>
        /// <param name="inactivityTimeoutSecs">Time out after this much time with no user interaction per screen select.</param>
        /// <param name="skipDeviceBypass">Some situations needs to call WorkLocationSelectManager without this back doors.  Cannot use the GuiType AlwaysBypassWorkLocationSelection(false) or Location SuppressWorkLocationPrompt(true).  These situations include User "Change Work Location" feature on the main menu.</param>
        public WorkLocationSelectManager(IDisplayManagerInfo info, int deviceLocationId, WcfEmployee employee, int initialLocation, Action<WcfEmployee, int?, WcfLocation, WcfLocationGeneric, string> callback, bool speakPromptText = false, int inactivityTimeoutSecs = 0, bool skipDeviceBypass = false)
        {
            mInfo = info;
            mEmployee = employee;
            mCallback = callback;
            mSpeakPromptText = speakPromptText;
            // The initial location is both the root the selector opens at and the parent id passed
            // to the callback when no work location is picked.
            mWorkLocationParentId = initialLocation;
            mDeviceLocationId = deviceLocationId;
            mInactivityTimeoutSecs = inactivityTimeoutSecs;
            mSkipDeviceBypass = skipDeviceBypass;
            // The flow starts inside the constructor, so the callback can run before the
            // constructor returns, for example on device bypass.
            LaunchSelectWorkLocation();
        }

        /// <summary>
        /// Lazy get of work location config getter
        /// </summary>
        private WcfConfigGetter ConfigGetter(DbConnection dbConnection)
        {
            // One getter is kept and rebound to each new connection, because every connection is
            // disposed at the end of its using block.
            if (mConfigGetter is null)
            {
                mConfigGetter = new WcfConfigGetter(dbConnection);
            }
            else
            {
                mConfigGetter.RefreshDbConnection(dbConnection);
            }
            return mConfigGetter;
        }

        private void LaunchSelectWorkLocation()
        {
            // Cleared so that navigating back to this step cannot complete with an earlier pick.
            mWorkLocation = null;

            var workOrderEntryEnabled = false;
            var isTreeOfWorkLocations = false;
            var suppressPrompt = false;
            using (var dba = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dba.Open();
                //Data Interface for work locations
                var dbWorkLocation = new LocationTreeDb(dba);
                // Search for an applied configuration at this device location
                var config = ConfigGetter(dba).GetAppliedConfigForLocationId(mDeviceLocationId);
                // A null config means no configuration applies at the device location, so every
                // option defaults to off.
                suppressPrompt = config?.SuppressWorkLocationsPrompt ?? false;
                workOrderEntryEnabled = config?.WorkOrderEntryEnabled ?? false;
                isTreeOfWorkLocations = dbWorkLocation.ValidWorkLocationCheck(mEmployee.Id);
                mWorkOrderUiOption = config?.WorkOrderUiOption ?? default(WorkOrderUiOptions);
            }
            // Checked after the config read, so mWorkOrderUiOption is set even when bypassing.
            // Bypass completes with the employee and parent id but no work location, generic or
            // work order.
            if (!mSkipDeviceBypass && mInfo.GuiType.AlwaysBypassWorkLocationSelection())
            {
                Complete();
                return;
            }

            //Build Overlay
            if (isTreeOfWorkLocations && !suppressPrompt)
            {
                // The title adds the work order scan prompt only when work order entry is enabled.
                // Scans typed into the selector go to the same handler as the work order prompt.
                new WorkLocationSelectorVM(mInfo, mEmployee, mWorkLocationParentId.Value,
                    workOrderEntryEnabled ? GUIStrings.SelectWorkLocation + " / " + GUIStrings.ScanWorkOrder : GUIStrings.SelectWorkLocation,
                    workOrderEntryEnabled, OnWorkLocationPicked, OnWorkOrderScanReceived, mWorkOrderUiOption, mSpeakPromptText, mInactivityTimeoutSecs).Launch();
            }
            else
            {
                // With no work location prompt, fall through to work order entry, or complete with
                // no work location.
                if (workOrderEntryEnabled)
                {
                    LaunchScanWorkOrder();
                }
                else
                {
                    Complete();
                }
            }
        }

        /// <summary>
        /// A null workOrderEntryEnabled re-reads the setting from the selected work location's
        /// config. That happens when backing out of work order entry. The pick path passes the
        /// value it already read.
        /// </summary>
        private void LaunchSelectTemplateGeneric(bool? workOrderEntryEnabled = null)
        {
            // Cleared so that backing out of the generic picker leads to the work location
            // selector, not to this picker again.
            mLocationGeneric = null;

            if (workOrderEntryEnabled is null)
            {
                using (var dba = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dba.Open();
                    // mWorkLocation must be set before this step runs.
                    workOrderEntryEnabled = ConfigGetter(dba).GetAppliedConfigForLocationId(mWorkLocation.Id)?.WorkOrderEntryEnabled ?? false;
                }
            }

            new Templates.LocationTemplateGenericPickerOverlayVM(mInfo, mWorkLocation.Id,
                workOrderEntryEnabled.Value ? GUIStrings.SelectSecondaryWorkLocation + " / " + GUIStrings.ScanWorkOrder
                : GUIStrings.SelectSecondaryWorkLocation, OnLocationGenericPicked, OnWorkOrderScanReceived, mWorkOrderUiOption, mSpeakPromptText, mInactivityTimeoutSecs).Launch();
        }

        private void LaunchScanWorkOrder()
        {
            WorkOrderEntryHandler.GatherWorkOrder(mInfo, mWorkOrderUiOption, OnWorkOrderScanReceived);
        }

        /// <summary>
        /// Compete with the WorkLocationSelected Callback.
        /// </summary>
        private void Complete()
        {
            // Complete always passes the employee. A non-null employee tells the caller the flow
            // finished, even when the work location is null.
            mCallback?.Invoke(mEmployee, mWorkLocationParentId, mWorkLocation, mLocationGeneric, mWorkOrder);
        }

        /// <summary>
        /// Complete with the WorkLocationSelected Callback.  Every param is null.
        /// </summary>
        private void Cancel()
        {
            // All nulls, including the employee, mean the user backed out of the whole flow.
            mCallback?.Invoke(null, null, null, null, null);
        }

        private void OnWorkLocationPicked(LocationTreeDisplay obj)
        {
            // A null pick means the selector was cancelled.
            if (obj is null)
            {
                Cancel();
                return;
            }
            // The tree node's parent becomes the delivery location reported to the callback.
            mWorkLocationParentId = obj.ParentId;

            bool workOrderEntryEnabled = false;
            using (var dba = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dba.Open();
                WcfLocationGetter locGetter = new WcfLocationGetter(dba);
                mWorkLocation = locGetter.GetByPrimaryKey(obj.Id);
                // Work order entry for this step follows the picked work location's applied
                // config, not the device's.
                workOrderEntryEnabled = ConfigGetter(dba).GetAppliedConfigForLocationId(mWorkLocation.Id)?.WorkOrderEntryEnabled ?? false;
            }

            // A template takes precedence over the location's work order setting. Its generic
            // picker also offers work order scan when that setting is enabled.
            if (mWorkLocation.TemplateId.HasValue)
            {
                LaunchSelectTemplateGeneric(workOrderEntryEnabled);
            }
            else if (workOrderEntryEnabled)
            {
                LaunchScanWorkOrder();
            }
            else
            {
                Complete();
            }
        }

        private void OnLocationGenericPicked(WcfTemplateGenericJunction? templateGeneric)
        {
            // No value means the user backed out of the generic picker.
            if (templateGeneric.HasValue)
            {
                using (var dba = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dba.Open();
                    LocationGenericDb locGenDb = new LocationGenericDb(dba, false);
                    mLocationGeneric = locGenDb.GetById(templateGeneric.Value.GenericId);
                }
                // Whether to prompt for a work order is decided per template generic junction, not
                // by the location config.
                if (templateGeneric.Value.WorkOrderEnabled)
                {
                    LaunchScanWorkOrder();
                }
                else
                {
                    Complete();
                }
            }
            else
            {
                // Go backwards from the Template Generic to the Work Location Selector
                LaunchSelectWorkLocation();
            }
        }

        private void OnWorkOrderScanReceived(string workOrder)
        {
            // The raw input is logged, including empty input.
            Common.Log.Write("User input: " + workOrder);

            // Empty or whitespace input is treated as "back", never as a work order.
            if (!string.IsNullOrWhiteSpace(workOrder))
            {
                mWorkOrder = workOrder;
                Complete();
            }
            else
            {
                // Go backwards from the Work Order Entry to a valid home screen.
                if (mLocationGeneric is object)
                {
                    LaunchSelectTemplateGeneric();
                }
                else if (mWorkLocation is object)
                {
                    LaunchSelectWorkLocation();
                }
                else
                {
                    Cancel();
                }
            }
        }
    }
}
