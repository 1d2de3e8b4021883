/*
 * Builds, confirms and sends a bulk edit of tools, grouped by the device that holds each tool. The
 * constructor loads the location tree and location list once. Execute then resolves each edit
 * target's device location, asks the subclass to build one item per target through
 * ConstructMassEditItem, and saves counts for the confirmation prompt. After the user accepts, and
 * a second prompt if a subclass supplies one, SendUpdateToService runs on a background task. It
 * sends the supported items device by device, in chunks when batching is allowed, and collects
 * failures for a final report. Subclasses fill in item construction and the actual SendUpdate
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public abstract partial class AbstractMassToolEditVM : ToolControlGUI.Shared.AbstractProgressLogVM
    {
        /// <summary>
        /// Chunk size for one device's updates when the subclass allows batching. For example, 600
        /// items go out as 250, 250 and 100.
        /// </summary>
        private const int MaxItemsPerUpdate = 250;

        protected HotLinkEditInfo mEditRequest;
        protected readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Progress counters for the send phase. mTotalDeviceCount is set from the unique-device
        /// count, and mCurrentDevice advances once per device group.
        /// </summary>
        protected int mTotalDeviceCount;
        protected int mCurrentDevice;
        protected readonly int mLocalDeviceId;
        /// <summary>
        /// Loaded once in the constructor and reused by Execute to find each home location's device
        /// ancestor without further queries.
        /// </summary>
        protected List<WcfLocationClosure> mLocationTree;
        protected List<WcfLocation> mLocations;
        /// <summary>
        /// These three stay -1 until SaveStatsForPrompt runs, so the prompt strings are only
        /// meaningful after Execute has reached that step.
        /// </summary>
        protected int mUniqueDeviceCount = -1;
        protected int mToolCount = -1;
        protected int mUnsupportedToolCount = -1;
        protected bool mHasUnsupportedUpdate;

        public AbstractMassToolEditVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(GUIStrings.Editing + ": " + GUIStrings.Tools, info)
        {
            mEditRequest = editRequest;
            mInfo = info;
            mLocalDeviceId = localDeviceId;

            Common.Log.Write(mEditRequest.LogInfo());

            // A short-lived connection is used here just to cache the location data. Execute opens
            // its own connection later.
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                var tool = new ToolControl.Database.Update.LocationTreeDb(dbConnection);
                mLocationTree = tool.GetCompleteLinkList();
                var locationGetter = new ToolControl.Database.Getters.WcfLocationGetter(dbConnection, null, null);
                mLocations = locationGetter.GetAll();
            }
        }

        /// <summary>
        /// Optional limit on the total number of edit targets. Null means no limit.
        /// ProcessSendUpdateUpdate checks it against the whole request, not against the current
        /// batch.
        /// </summary>
        protected virtual int? MaxMassItems => null;

        #region MassEditItem
        /// <summary>
        /// One planned edit for one target. It carries the payload, where it lives, and whether it
        /// must be skipped and why.
        /// </summary>
        public class MassEditItem<T> : IMassEditItem
        {
            public T Update;

            public int HomeLocationId { get; }
            public int DeviceLocationId { get; }
            public bool IsUnsupportedRequest { get; }
            public ChangeProhibitedReasons ErrorType { get; }

            public MassEditItem(int homeLocationId, int deviceLocationId, T update, bool deviceLocationRequired = true)
            {
                HomeLocationId = homeLocationId;
                DeviceLocationId = deviceLocationId;
                // An item is unsupported when it needs a device but none was found (-1), or when
                // the subclass produced no update. ErrorType is not set here, so it keeps the
                // enum's default value, ToolMustBelongToDevice.
                IsUnsupportedRequest = (deviceLocationRequired && DeviceLocationId == -1) || update is null;
                Update = update;
            }

            /// <summary>
            /// For edits that need no device. The item is always supported and groups under device
            /// id -1 when sent.
            /// </summary>
            public MassEditItem(int homeLocationId, T update)
            {
                HomeLocationId = homeLocationId;
                DeviceLocationId = -1;
                IsUnsupportedRequest = false;
                Update = update;
            }

            /// <summary>
            /// A null errorType means the edit is allowed and stores the update. A non-null
            /// errorType marks the item unsupported and leaves Update at its default.
            /// </summary>
            public MassEditItem(T update, ChangeProhibitedReasons? errorType)
            {
                HomeLocationId = -1;
                DeviceLocationId = -1;
                if (errorType == null)
                {
                    IsUnsupportedRequest = false;
                    Update = update;
                }
                else
                {
                    IsUnsupportedRequest = true;
                    ErrorType = errorType.Value;
                }
            }

            /// <summary>
            /// An item that only records why the change was refused.
            /// </summary>
            public MassEditItem(ChangeProhibitedReasons errorType)
            {
                HomeLocationId = -1;
                DeviceLocationId = -1;
                IsUnsupportedRequest = true;
                ErrorType = errorType;
            }
        }

        public enum ChangeProhibitedReasons
        {
            ToolMustBelongToDevice,
            CantDeactivateToolInPocket,
            CantDeactivateDevice,
            AlreadyDeactivated,
            ItemNotFound,
            CantDeliverNonIssuedTool,
            CantMoveHomeLocationForKitTool,
            ToolMustBeIssuedBeforeMovingToAnotherDevice,
            CantMoveHomeLocationForDevice,
            CantMoveHomeLocationToolInPocket,
            CantCompleteToolNotInProcess,
            NoTagFound,
            TagTooLong,
        }

        public interface IMassEditItem
        {
            int HomeLocationId { get; }
            int DeviceLocationId { get; }
            bool IsUnsupportedRequest { get; }
            ChangeProhibitedReasons ErrorType { get; }
        }
        #endregion

        #region Execute
        /// <summary>
        /// Targets are grouped by home location so the ancestor lookup runs once per group rather
        /// than once per target.
        /// </summary>
        public virtual void Execute()
        {
            List<IMassEditItem> updates = new List<IMassEditItem>();

            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                List<WcfDevice> devices = null;

                // Divide them into groups for each device
                var deviceTypes = EnumHelpers.ValuesWhereTrue<LocationTypes>(x => x.IsDevice());
                foreach (var homeLocGroup in mEditRequest.EditTargets.GroupBy(et => et.HomeLocationId))
                {
                    // Walks the cached tree upward from the home location to the nearest location
                    // whose type counts as a device. Null means no device ancestor exists, which
                    // is the pocket case.
                    int? deviceLocationId = mLocationTree.GetAncestorForType(homeLocGroup.Key, deviceTypes, mLocations);

                    if (deviceLocationId != null)
                    {
                        // If we did find it simply use the canned locationId's. Much faster.
                        updates.AddRange(homeLocGroup.Select(hlg => ConstructMassEditItem(hlg, homeLocGroup.Key, deviceLocationId.Value, dbConnection)));
                    }
                    else // in a pocket
                    {
                        // If we haven't yet gotten the devices and we have some editable targets that may be in pockets we need to look up the devices.
                        if (devices is null)
                        {
                            // The device list is fetched lazily, at most once per Execute, and
                            // only when some group has no device ancestor.
                            var deviceGetter = new ToolControl.Database.Getters.WcfDeviceGetter(dbConnection, null, null);
                            devices = deviceGetter.GetAll();
                        }

                        foreach (var editTarget in homeLocGroup)
                        {
                            // A tool in a pocket is matched to a device whose ToolId equals the
                            // target's SubId. With no match, -1 is passed, which the first
                            // MassEditItem constructor treats as unsupported.
                            var device = devices.FirstOrDefault(d => d.ToolId == editTarget.SubId);
                            updates.Add(ConstructMassEditItem(editTarget, homeLocGroup.Key, device?.InventoryLocationId ?? -1, dbConnection));
                        }
                    }
                }
            }



            // A subclass can veto or adjust the list here. Returning false cancels the command
            // without prompting.
            if (PerformAdditionalProcessingToListOfUpdates(updates))
            {
                SaveStatsForPrompt(updates);
                PromptUserToConfirmOperation(updates);
            }
            else
                CancelCommandExecute();
        }

        protected virtual bool PerformAdditionalProcessingToListOfUpdates(List<IMassEditItem> massEditItems)
            => true;

        /// <summary>
        /// Example: 10 items, 3 unsupported, and the 7 supported ones across 2 device ids give
        /// mUniqueDeviceCount 2, mToolCount 7 and mUnsupportedToolCount 3. Supported items with
        /// device id -1 count as one device.
        /// </summary>
        private void SaveStatsForPrompt(List<IMassEditItem> updates)
        {
            var tmpUniqueDeviceIds = updates.Where(u => !u.IsUnsupportedRequest)
                                            .Select(dt => dt.DeviceLocationId)
                                            .Distinct()
                                            .ToList();

            mUniqueDeviceCount = tmpUniqueDeviceIds.Count;
            mHasUnsupportedUpdate = updates.Any(u => u.IsUnsupportedRequest);
            mTotalDeviceCount = mUniqueDeviceCount;
            mToolCount = updates.Count;

            mUnsupportedToolCount = 0;
            if (mHasUnsupportedUpdate)
            {
                mUnsupportedToolCount = updates.Count(dt => dt.IsUnsupportedRequest);
                mToolCount -= mUnsupportedToolCount;
            }
        }

        protected virtual string GetBaseUnsupporedErrorpromptString()
        {
            // Shows refused items over the total, e.g. "(3/10)", because mToolCount excludes the
            // unsupported ones.
            return $"{GUIStrings.ChangeProhibited} ({mUnsupportedToolCount}/{mToolCount + mUnsupportedToolCount})";
        }

        /// <summary>
        /// Returns an empty string when nothing was refused. Otherwise it adds one line per refusal
        /// reason with its count.
        /// </summary>
        private string BuildUnsupportedErrorPromptString(List<IMassEditItem> updates)
        {
            if (mHasUnsupportedUpdate)
            {
                var prompt = GetBaseUnsupporedErrorpromptString();
                
                foreach (var errorTypeGroup in updates.Where(u => u.IsUnsupportedRequest).GroupBy(u => u.ErrorType))
                {
                    prompt += $"\n{errorTypeGroup.Count()}" +
                                 $": {errorTypeGroup.Key.ToReasonString()}";
                }

                return prompt;
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the supported-item and unique-device counts saved by SaveStatsForPrompt.
        /// </summary>
        protected virtual string GetUserPromptToConfirm() =>
            $": {mToolCount} {GUIStrings.Tools} {GUIStrings.ContainedIn} {mUniqueDeviceCount} {GUIStrings.Devices}?";
        #endregion

        #region User Confirmation
        /// <summary>
        /// On acceptance, a non-null GetAdditionalPromptString adds a second confirmation dialog
        /// before anything is sent. Declining either dialog ends with OnFinished.
        /// </summary>
        private void OnUserConfirmResponse(bool accepted, List<IMassEditItem> updates)
        {
            Common.Log.Write($"User response: {accepted}");
            if (accepted)
            {
                var additionalPromptString = GetAdditionalPromptString();
                if (additionalPromptString is null)
                {
                    SendUpdateToService(updates);
                }
                else
                {
                    new DialogOverlayVM(
                        additionalPromptString,
                        mInfo,
                        x => OnUserSecondConfirmResponse(x, updates),
                        GUIStrings.Confirm,
                        GUIStrings.Cancel,
                        height: 28.0
                    ).Launch();
                }
            }
            else
                OnFinished();
        }

        private void OnUserSecondConfirmResponse(bool accepted, List<IMassEditItem> updates)
        {
            Common.Log.Write($"User response: {accepted}");
            if (accepted)
                SendUpdateToService(updates);
            else
                OnFinished();
        }

        /// <summary>
        /// Subclasses return text to require the second confirmation. Null skips it.
        /// </summary>
        protected virtual string GetAdditionalPromptString() => null;
        #endregion

        #region SendUpdateToService
        /// <summary>
        /// Per-device hook that runs just before sending. The returned list is what gets sent and
        /// counted.
        /// </summary>
        protected virtual List<IMassEditItem> PreprocessUpdatesToService(int deviceLocationId, List<IMassEditItem> updates)
            => updates;

        /// <summary>
        /// Returning false sends the whole device group in one call regardless of size.
        /// </summary>
        protected virtual bool SupportBatching(List<IMassEditItem> updates)
            => true;

        /// <summary>
        /// All sending happens on a background task. Unsupported items are dropped here, and the
        /// rest are grouped by device location.
        /// </summary>
        private void SendUpdateToService(List<IMassEditItem> massUpdates)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(
                ToolControlSystem.Enums.ConditionLocations.GuiSecondaryOperations,
                mInfo,
                () => {
                    UpdateProgress(GUIStrings.Update + " " + GUIStrings.Devices);
                    List<(int, int, int, ConditionInfo)> failedDeviceIdList = new List<(int, int, int, ConditionInfo)>();

                    foreach (var deviceIdGroup in massUpdates.Where(m => !m.IsUnsupportedRequest).GroupBy(datu => datu.DeviceLocationId))
                    {
                        var updates = PreprocessUpdatesToService(deviceIdGroup.Key, deviceIdGroup.ToList());

                        // Batching applies only above MaxItemsPerUpdate. The loop runs while i*250
                        // < count, so 600 items give i = 0, 1, 2.
                        if(SupportBatching(updates) && updates.Count > MaxItemsPerUpdate)
                        {
                            for(int i = 0; (i * MaxItemsPerUpdate) < updates.Count; i++)
                            {
                                var currentUpdateSet = updates.Skip(i*MaxItemsPerUpdate).Take(MaxItemsPerUpdate).ToList();

                                try
                                {
                                    ProcessSendUpdateUpdate(deviceIdGroup.Key, currentUpdateSet);

                                    var tempPromptString2 = $" : {GUIStrings.Tools} -({(i + 1) * MaxItemsPerUpdate})/({updates.Count})";
                                    RefreshProgressBar($" ({mCurrentDevice})/({mTotalDeviceCount}){tempPromptString2}", false);
                                }
                                catch (ToolControlException e)
                                {
                                    // Records every item from this batch onward as failed. For
                                    // example, a failure at i=1 of 600 reports 350. Later batches
                                    // are still attempted and may add their own entries.
                                    var failedBatchSize = updates.Count - (i * MaxItemsPerUpdate);
                                    e.Condition.Details += $" : {GUIStrings.Tools} {GUIStrings.Failed} ({failedBatchSize})/({updates.Count})";
                                    failedDeviceIdList.Add((deviceIdGroup.Key, failedBatchSize, updates.Count, e.Condition));
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                ProcessSendUpdateUpdate(deviceIdGroup.Key, updates);
                            }
                            catch (ToolControlException e)
                            {
                                // Without batching, a failure counts the whole device group as
                                // failed.
                                failedDeviceIdList.Add((deviceIdGroup.Key, updates.Count, updates.Count, e.Condition));
                            }
                        }

                        // The device counter advances even when the group failed, so progress
                        // always reaches the total.
                        mCurrentDevice++;
                        RefreshProgressBar(mCurrentDevice, mTotalDeviceCount);
                    }

                    if (failedDeviceIdList.Count == 0)
                    {
                        var promptString = GUIStrings.Complete + ": " + GUIStrings.Success;
                        UpdateProgress(promptString);
                        // CancelCommandExecute is passed as the success overlay's callback. Any
                        // warning addendum is appended after a blank line.
                        new MessageOverlayVM(string.IsNullOrEmpty(WarningStringAddendum)
                            ? promptString
                            : promptString + "\n\n" + WarningStringAddendum, 
                            mInfo, CancelCommandExecute).Launch();
                    }
                    else
                    {
                        ReportFailureExplanation(failedDeviceIdList);
                        if (!string.IsNullOrEmpty(WarningStringAddendum))
                            UpdateProgress(WarningStringAddendum);
                    }
                    
                    // Reset so a later run starts counting from zero.
                    mCurrentDevice = 0;
                },
                null);
        }

        protected virtual string WarningStringAddendum { get; }

        /// <summary>
        /// Performs the actual service call for one device's items. Exceptions are normalised by
        /// ProcessSendUpdateUpdate.
        /// </summary>
        protected abstract void SendUpdate(int deviceLocationId, List<IMassEditItem> updates);

        /// <summary>
        /// Called once per edit target inside Execute's open connection. Any database reads should
        /// use the passed connection.
        /// </summary>
        protected abstract IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection);

        private void ProcessSendUpdateUpdate(int deviceLocationId, List<IMassEditItem> updates)
        {
            try
            {
                // Because the check uses the full request size, every batch and device group
                // throws once the limit is exceeded.
                if (MaxMassItems is int maxMassItems
                        && mEditRequest.EditTargets.Count > maxMassItems)
                {
                    var details = $"{GUIStrings.ExceededMassToolEditItems} {MaxMassItems}";
                    throw new ToolControlException(
                        new ConditionInfo(
                            ToolControlSystem.Enums.ConditionCodes.InvalidInput,
                            ToolControlSystem.Enums.ConditionLocations.GuiMassToolEdit,
                                null) { Details = details });
                }

                SendUpdate(deviceLocationId, updates);
                return;
            }
            catch (ToolControlValidationException e)
            {
                // Validation errors are caught first so their text is appended to the condition
                // before it is rethrown to the caller's failure list.
                e.Condition.Details += string.Join(Environment.NewLine, e.ValidationErrors.Select(err => err.ToDisplayString()));
                throw;
            }
            catch (ToolControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is wrapped as a ToolControlException, so
                // SendUpdateToService's catch records it as a device failure instead of it
                // escaping the task.
                throw new ToolControlException(
                    new ConditionInfo(
                        ToolControlSystem.Enums.ConditionCodes.InternalGUISoftwareError,
                        ToolControlSystem.Enums.ConditionLocations.GuiSecondaryOperations,
                        e.Message),
                        e);
            }
        }

        /// <summary>
        /// Builds one line per failure entry and posts them all to the progress log.
        /// </summary>
        protected void ReportFailureExplanation(List<(int deviceLocationId, int failedItems, int fullBatchAmount, ConditionInfo condition)> failedDeviceIdList)
        {
            List<string> failedDevices;
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var locationGetter = new ToolControl.Database.Getters.WcfLocationGetter(dbConnection, null, null);
                // A device id with no matching location, such as -1, is shown as
                // GUIStrings.Service. Tabs and line breaks are stripped so each failure stays on a
                // single line.
                failedDevices = failedDeviceIdList.Select(d => "   " + GUIStrings.Failed
                    + " - " + (locationGetter.GetByPrimaryKey(d.deviceLocationId)?.DisplayName ?? GUIStrings.Service) +
                    $": {d.failedItems} of {d.fullBatchAmount} {GUIStrings.Tools}:" + " " +
                    d.condition.ShortDisplay + " (" + d.condition.Details + ")")
                    .Select(d => Regex.Replace(d, @"\t|\n|\r", ""))
                    .ToList();
            }

            UpdateProgress(GUIStrings.FinishedWithErrors + " : " + Environment.NewLine + string.Join(Environment.NewLine, failedDevices));
        }
        #endregion
    }
}
