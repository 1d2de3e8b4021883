/*
 * Delivers a set of tools to a chosen location, recipient and courier. Each target becomes a
 * ToolDeliveryMassEditItem or a prohibited item: personal tools are fetched through the service,
 * while issued tools are checked against the database for existence, deactivation and issue
 * behavior. Confirmation is split across callbacks. PromptUserToConfirmOperation stores the
 * updates and opens a location picker. OnLocationPicked builds the recipient and courier lists and
 * opens an employee picker. OnEmployeesPicked only then hands back to the base confirmation.
 * Cancelling either picker calls OnFinished, and SendUpdateToDevice later uses the three stored
 * selections.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Locations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class MassToolDeliveryVM : AbstractMassToolEditVM<HotLinkEditInfo>, IStandardDeviceOverlay, IStandardDeviceOverlay<object>
    {
        /// <summary>
        /// The updates are kept here because confirmation resumes in OnEmployeesPicked, after both
        /// overlays have closed.
        /// </summary>
        List<IMassEditItem> mUpdates;
        protected LocationTreeDisplay mSelectedLocation;
        protected WcfEmployee mSelectedRecipient;
        protected WcfEmployee mSelectedCourier;

        public MassToolDeliveryVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(editRequest, info, localDeviceId)
        {
        }

        protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId,
            int deviceLocationId, DbConnection dbConnection)
        {
            // Personal tools come from the service, not the given connection, and any exception
            // during the fetch produces a ToolNotExists item.
            if (target is PersonalToolMassEditTarget)
            {
                WcfPersonalTool personalTool = null;
                try
                {
                    mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.PERSONAL_TOOL_GET, () =>
                    {
                        personalTool = mInfo.ServiceInterface.GetPersonalTool(target.Id);
                    }, createNewDbConnection: true);
                }
                catch (Exception)
                {
                    return new MassEditItem<int>(ChangeProhibitedReasons.ToolNotExists);
                }

                return new ToolDeliveryMassEditItem(homeLocationId, target.Id, personalTool);
            }

            var issuedToolGetter = new WcfIssuedToolGetter(dbConnection);
            // The same target.Id is used as the key for both the issued-tool lookup and the tool
            // lookup.
            WcfIssuedTool issuedTool = issuedToolGetter.GetByPrimaryKey(target.Id);
            if (issuedTool == null)
            {
                // A missing issued-tool record is reported as deleted during the process, even
                // before the tool itself is checked.
                return new MassEditItem<int>(ChangeProhibitedReasons.ToolDeletedDuringProcess);
            }

            var toolGetter = new WcfToolGetter(dbConnection);
            WcfTool tool = toolGetter.GetByPrimaryKey(target.Id);

            if (tool != null && !tool.Deactivated)
            {
                var masterToolGetter = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache);
                WcfMasterTool masterTool = masterToolGetter.GetByPrimaryKey(tool.MasterToolID);
                // An active tool whose master tool is non-issuable is rejected with the PickingUp
                // reason.
                if (masterTool.IssueBehavior == IssueBehavior.NonIssuable)
                {
                    return new MassEditItem<int>(ChangeProhibitedReasons.PickingUp);
                }

                return new ToolDeliveryMassEditItem(homeLocationId, target.Id, issuedTool, tool);
            }

            // The order of checks matters: an active tool yields a delivery item, a missing tool
            // yields ToolNotExists, and a tool that exists but is deactivated yields
            // ToolDeactivated.
            if (tool == null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.ToolNotExists);
            }

            return new MassEditItem<int>(ChangeProhibitedReasons.ToolDeactivated);
        }

        protected override string GetUserPromptToConfirm()
        {
            // Puts the delivery verb in front of the base "tools contained in devices" suffix.
            return GUIStrings.Deliver + base.GetUserPromptToConfirm();
        }

        /// <summary>
        /// The base confirmation is deliberately not called here; it runs only after a location and
        /// both employees have been picked.
        /// </summary>
        protected override void PromptUserToConfirmOperation(List<IMassEditItem> updates)
        {
            mUpdates = updates;

            var overlay = new ToolDeliveryLocationPickerOverlayVM(mInfo, GUIStrings.SelectToolDeliveryLocation,
                EventLog.ROOT_LOCATION_ID, OnLocationPicked);
            overlay.Launch();
        }

        private void OnLocationPicked(LocationTreeDisplay location)
        {
            // A null location means the picker was cancelled, so the edit ends without
            // confirmation.
            if (location == null)
            {
                OnFinished();
                return;
            }

            mSelectedLocation = location;


            var recipients = new List<WcfEmployee>();
            var couriers = new List<WcfEmployee>();

            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var locTree = new LocationTreeDb(conn);
                // Recipients must hold CanDeliverTools and couriers must hold CanCruise at the
                // picked location.
                List<WcfEmployee> tmpRecipient = new WcfEmployeeGetter(conn)
                    .FilterByPermissionAtAllLocations(Permissions.CanDeliverTools, new List<int> { location.Id });
                List<WcfEmployee> tmpCuriers = new WcfEmployeeGetter(conn)
                    .FilterByPermissionAtAllLocations(Permissions.CanCruise, new List<int> { location.Id });

                // Each home location taken from both lists is checked once for the current
                // employee, and employees whose home location fails the check are dropped from
                // both lists.
                List<int> homeLocations = tmpRecipient.Union(tmpCuriers).Select(e => e.HomeLocationId).Distinct()
                    .ToList();
                var recipientsLookup = tmpRecipient.ToLookup(e => e.HomeLocationId);
                var couriersLookup = tmpCuriers.ToLookup(e => e.HomeLocationId);
                foreach (int hL in homeLocations)
                {
                    if (locTree.PermissionCheck(mInfo.CurrentEmployee.Id, hL, Permissions.None))
                    {
                        recipients.AddRange(recipientsLookup[hL]);
                        couriers.AddRange(couriersLookup[hL]);
                    }

                }

                // Both lists are sorted by display name before they are shown.
                recipients = recipients.OrderBy(x => x.DisplayName).ToList();
                couriers = couriers.OrderBy(x => x.DisplayName).ToList();
            }


            var recipientSwapOverlay = new ToolDeliveryEmployeeSelectOverlayVM(mInfo, recipients, couriers,
                OnEmployeesPicked);
            recipientSwapOverlay.Launch();
        }

        private void OnEmployeesPicked(WcfEmployee recipient, WcfEmployee courier)
        {
            // If either choice is missing, the edit ends without confirmation.
            if (recipient == null || courier == null)
            {
                OnFinished();
                return;
            }

            mSelectedRecipient = recipient;
            mSelectedCourier = courier;

            // Resumes the normal confirmation with the updates saved in
            // PromptUserToConfirmOperation.
            base.PromptUserToConfirmOperation(mUpdates);
        }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.DROPOFF_DELIVERING, () =>
            {
                // Tool ids come from items that hold a Tool and personal-tool ids from items that
                // hold a PersonalTool. Each constructor sets only one of these, so an item lands
                // in at most one list. The last argument tells the service whether the GUI runs on
                // a device.
                mInfo.ServiceInterface.DeliveringTools(
                    updates
                        .Select(u => (u as ToolDeliveryMassEditItem).Tool?.ID)
                        .Where(x => x.HasValue).Select(x => x.Value)
                        .ToList(),
                    updates
                        .Select(u => (u as ToolDeliveryMassEditItem).PersonalTool?.Id)
                        .Where(x => x.HasValue).Select(x => x.Value)
                        .ToList(),
                    mSelectedCourier.Id,
                    mSelectedRecipient.Id,
                    mSelectedLocation.Id,
                    mInfo.GuiType.IsDevice());
            }, createNewDbConnection: true);
        }
    }

    /// <summary>
    /// Holds either an issued tool with its tool or a personal tool, depending on which constructor
    /// built it; the fields of the other kind stay null.
    /// </summary>
    public class ToolDeliveryMassEditItem : MassEditItem<int>
    {
        public WcfIssuedTool IssuedTool { get; }
        public WcfTool Tool { get; }
        public WcfPersonalTool PersonalTool { get; }

        public ToolDeliveryMassEditItem(int homeLocationId, int update, WcfIssuedTool issuedTool, WcfTool tool) : base(
            homeLocationId, update)
        {
            IssuedTool = issuedTool;
            Tool = tool;
        }

        public ToolDeliveryMassEditItem(int homeLocationId, int update, WcfPersonalTool personalTool) : base(
            homeLocationId, update)
        {
            PersonalTool = personalTool;
        }
    }
}
