/*
 * Serves as the shared base for mass tool edits. The constructor loads the location tree and all
 * locations once. MassEditItemsGetter uses them to resolve each edit target to the nearest
 * device-type ancestor of its home location, and the subclass builds one item per target.
 * SaveStatsForPrompt counts the devices for the confirmation prompt. SendUpdateGroupToService then
 * sends one batch per device location through the subclass's SendUpdateToDevice and collects
 * failures into mFailedDeviceIdList. ReportFailureExplanation reads that list, so it depends on
 * SendUpdateGroupToService having run first.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public abstract class AbstractMassToolEditVM<T_REQUEST> : AbstractMassEditVM<T_REQUEST> where T_REQUEST : IMassEditRequest
    {
        protected readonly IDisplayManagerInfo mInfo;

        protected int mTotalDeviceCount;
        protected int mCurrentDevice;
        protected readonly int mLocalDeviceId;

        protected List<WcfLocationClosure> mLocationTree;
        protected List<WcfLocation> mLocations;

        /// <summary>
        /// Null until SendUpdateGroupToService runs, which replaces it with an empty list on each
        /// call before filling it with failures from every device group.
        /// </summary>
        List<(int homeLocationId, int deviceLocationId, int affected, ConditionInfo errorMessage)>
            mFailedDeviceIdList = null;

        protected abstract void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates);

        protected abstract IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId,
            int deviceLocationId, DbConnection dbConnection);

        protected int mUniqueDeviceCount;

        public AbstractMassToolEditVM(T_REQUEST editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(editRequest, GUIStrings.Editing + ": " + GUIStrings.Tools, info)
        {
            mInfo = info;
            mLocalDeviceId = localDeviceId;

            // This connection serves only the two constructor loads; the cached tree and locations
            // are reused for every later ancestor lookup.
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                mLocationTree = new ToolControl.Database.Update.LocationTreeDb(dbConnection).GetCompleteLinkList();
                mLocations = new WcfLocationGetter(dbConnection).GetAll();
            }
        }

        public override List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection)
        {
            var itemList = new List<IMassEditItem>();

            List<WcfDevice> devices = null;
            // These are the location types for which IsDevice() is true, so GetAncestorForType
            // stops at the nearest device-like ancestor.
            var deviceLocationTypes = EnumHelpers.ValuesWhereTrue<LocationTypes>(x => x.IsDevice());
            // Grouping by home location means one ancestor lookup per home location, not per
            // target; for example, five targets in two home locations need two lookups.
            foreach (var homeLocGroup in mEditRequest.EditTargets.GroupBy(et => et.HomeLocationId))
            {

                int? deviceLocation = mLocationTree.GetAncestorForType(homeLocGroup.Key,
                    deviceLocationTypes, mLocations);
                if (deviceLocation != null)
                {
                    itemList.AddRange(homeLocGroup.Select(hlg =>
                        ConstructMassEditItem(hlg, homeLocGroup.Key, deviceLocation.Value, dbConnection)));
                }
                else
                {
                    // The device list is loaded at most once per call, and only when some home
                    // location has no device ancestor.
                    if (devices == null)
                    {
                        devices = new WcfDeviceGetter(dbConnection).GetAll();
                    }

                    foreach (var editTarget in homeLocGroup)
                    {
                        // The fallback matches the device whose ToolId equals the target's SubId;
                        // when none matches, -1 is used, and all such items later share one -1
                        // send group.
                        var device = devices.FirstOrDefault(d => d.ToolId == editTarget.SubId);
                        itemList.Add(ConstructMassEditItem(editTarget, homeLocGroup.Key,
                            device?.InventoryLocationId ?? -1, dbConnection));
                    }
                }
            }

            return itemList;
        }

        protected override void SaveStatsForPrompt(List<IMassEditItem> updates)
        {
            base.SaveStatsForPrompt(updates);

            // Unsupported items are left out of the device count; for example, supported items on
            // devices 7, 7 and 9 plus an unsupported one on 12 give a count of 2.
            List<int> updatedDevices = updates.Where(u => u.IsUnsupportedRequest == false)
                .Select(dt => dt.DeviceLocationId).Distinct().ToList();

            mUniqueDeviceCount = updatedDevices.Count;
            // Resetting the total here keeps the progress bar denominator equal to the number of
            // devices in the prompt.
            mTotalDeviceCount = mUniqueDeviceCount;
        }

        protected override string GetUserPromptToConfirm()
        {
            // This is only the tail of the prompt; subclasses prepend their verb to it.
            return $": {mItemCount} {GUIStrings.Tools} {GUIStrings.ContainedIn} {mUniqueDeviceCount} {GUIStrings.Devices}?";
        }

        /// <summary>
        /// Runs once per device group just before sending, so a subclass can reshape that group's
        /// items; the default sends them unchanged.
        /// </summary>
        protected virtual List<IMassEditItem> PreprocessUpdatesToService(int deviceLocationId,
            List<IMassEditItem> updates)
        {
            return updates;
        }

        protected override bool SendUpdateGroupToService(IEnumerable<IMassEditItem> massUpdates)
        {
            UpdateProgress($"{GUIStrings.Update} {GUIStrings.Devices}");

            mFailedDeviceIdList =
                new List<(int homeLocationId, int deviceLocationId, int affected, ConditionInfo errorMessage)>();
            // Each distinct DeviceLocationId is sent as its own batch; the label shows the count
            // before this group increments it, so the first of three reads "(0) / (3)".
            foreach (var deviceIdGroup in massUpdates.GroupBy(datu => datu.DeviceLocationId))
            {
                var deviceSubmission = PreprocessUpdatesToService(deviceIdGroup.Key, deviceIdGroup.ToList());
                var failReasons = SendMassUpdatesToService(deviceSubmission,
                    (updates) => { SendUpdateToDevice(deviceIdGroup.Key, updates); },
                    $"({mCurrentDevice}) / ({mTotalDeviceCount})");
                // Each failure is stored positionally from the group's device key and the
                // failure's affected, deviceCount and info values.
                mFailedDeviceIdList.AddRange(
                    failReasons.Select(e => (deviceIdGroup.Key, e.affected, e.deviceCount, e.info)));

                mCurrentDevice++;
                RefreshProgressBar(mCurrentDevice, mTotalDeviceCount, true);
            }

            // Resetting the counter lets a later send start again from zero.
            mCurrentDevice = 0;

            // True means at least one failure was recorded, not that the send succeeded.
            return mFailedDeviceIdList.Count() != 0;
        }

        protected override void ReportFailureExplanation()
        {
            List<string> failedTexts;
            // A fresh connection resolves home location names; when no location is found, the
            // Service text is shown in its place.
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var locationGetter = new WcfLocationGetter(conn);

                failedTexts = mFailedDeviceIdList
                    .Select((d) => "   " + GUIStrings.Failed + " - " +
                                   (locationGetter.GetByPrimaryKey(d.homeLocationId)?.DisplayName ??
                                    GUIStrings.Service) +
                                   $": {d.deviceLocationId} of {d.affected} {GUIStrings.Tools}:" +
                                   " " + d.errorMessage.ShortDisplay + " (" + d.errorMessage.Details + ")")
                    .Select(d => Regex.Replace(d, @"\t|\n|\r", ""))
                    .ToList();
            }

            UpdateProgress(GUIStrings.FinishedWithErrors + " : " +
                           Environment.NewLine + string.Join(Environment.NewLine, failedTexts));
        }
    }
}
