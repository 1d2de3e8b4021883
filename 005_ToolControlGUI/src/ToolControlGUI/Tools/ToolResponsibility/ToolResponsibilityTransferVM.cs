/*
 * First finds the device that is the ancestor of the new home location. It then sends one
 * responsibility update through the source device and, when the receiving device differs, a second
 * update for that device, reporting progress out of 2 steps. Any exception becomes a
 * ToolControlException, which is handed to the completion callback after the view model finishes,
 * optionally after a result message. mStarted keeps Activate from starting the work twice or after
 * a direct Execute call.
 */
using System;
using System.Collections.Generic;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Log = Common.Log;

namespace ToolControlGUI.Tools.ToolResponsibility
{
    //  Moves tools to a new home location outside their device: the device releases them to that location, issued to the
    //  employee who carries them, and the device holding the new home location requests them. Launched it shows its progress
    //  and runs in the background; Execute runs it on the calling thread. The callback gets null or the error.
    public class ToolResponsibilityTransferVM : AbstractProgressLogVM
    {
        private readonly List<int> mToolIds;
        private readonly int mFromDeviceLocationId;
        private readonly int mNewHomeLocationId;
        private readonly int mEmployeeId;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        private readonly Action<string> mProgressCallback;
        private readonly Action<ToolControlException> mCompletedCallback;
        private readonly bool mShowResult;
        /// <summary>
        /// Set by both Activate and Execute, so a view model already run through Execute does not
        /// start again when activated later.
        /// </summary>
        private bool mStarted;

        public ToolResponsibilityTransferVM(IDisplayManagerInfo info, List<int> toolIds, int fromDeviceLocationId, int newHomeLocationId, int employeeId,
            IUserDefinedFieldCacheProvider udfCache, Action<string> progressCallback, Action<ToolControlException> completedCallback, bool showResult = false)
            : base(GUIStrings.ChangeHomeLocation, info)
        {
            mToolIds = toolIds;
            mFromDeviceLocationId = fromDeviceLocationId;
            mNewHomeLocationId = newHomeLocationId;
            mEmployeeId = employeeId;
            mUdfCache = udfCache;
            mProgressCallback = progressCallback;
            mCompletedCallback = completedCallback;
            mShowResult = showResult;
        }

        public override void Activate()
        {
            base.Activate();
            if (!mStarted)
            {
                mStarted = true;
                // Runs Execute on a background task whose failures go to the display error handler
                // for this condition location.
                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolResponsibilityGui, Info, Execute);
            }
        }

        public void Execute()
        {
            mStarted = true;
            ToolControlException result = null;
            try
            {
                int receivingDeviceLocationId;
                using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    dbConnection.Open();
                    // A result of -1 skips the second update below.
                    receivingDeviceLocationId = new LocationTreeDb(dbConnection).GetDeviceAncestorId(mNewHomeLocationId);
                }

                Report($"{GUIStrings.SendingDataToService}: {mToolIds.Count} {GUIStrings.Tools}", 0);
                // The first update goes through the source device and carries the tools, their new
                // home location and the employee they are issued to.
                new ToolResponsibilityGuiUpdater(new WcfToolResponsibilityUpdate(mToolIds, mNewHomeLocationId, mEmployeeId, true, true),
                    mFromDeviceLocationId, mUdfCache).Execute(Info);

                // Skipped when the new home has no device ancestor or is under the source device
                // itself. Moving from device 12 to a location under 12 sends one update; moving to
                // a location under device 30 sends two.
                if (receivingDeviceLocationId != -1 && receivingDeviceLocationId != mFromDeviceLocationId)
                {
                    Report($"{GUIStrings.SendingDataToService}: {GUIStrings.Device}", 1);
                    // The second update is addressed to the receiving device by its own id.
                    new ToolResponsibilityGuiUpdater(new WcfToolResponsibilityUpdate(mToolIds, receivingDeviceLocationId, true),
                        receivingDeviceLocationId, mUdfCache).Execute(Info);
                }
                Report($"{GUIStrings.Complete}: {GUIStrings.Success}", 2);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Other exceptions are wrapped in an unhandled-exception condition that keeps the
                // original as the inner exception; the short text goes to the progress log.
                result = ex as ToolControlException ?? new ToolControlException(new ConditionInfo(ConditionCodes.UNHANDLED_EXCEPTION, ConditionLocations.ToolResponsibilityGui, ex.Message), ex);
                UpdateProgress(result.Condition.ShortDisplay);
            }

            // Finishes on success and failure alike, before any result overlay or callback.
            OnFinished();
            if (mShowResult)
            {
                if (result == null)
                {
                    new MessageOverlayVM($"{GUIStrings.ChangeHomeLocation}: {GUIStrings.Success}", Info).Launch();
                }
                else
                {
                    new ErrorMessageOverlayVM(result.Condition, Info).Launch();
                }
            }
            // Receives null on success and the error otherwise, after any result overlay has been
            // launched.
            mCompletedCallback?.Invoke(result);
        }

        /// <summary>
        /// Sets the progress text, moves the bar to stepsDone out of 2, and forwards the text to
        /// the caller's progress callback.
        /// </summary>
        private void Report(string progress, int stepsDone)
        {
            RefreshProgressBar(progress);
            RefreshProgressBar(stepsDone, 2);
            mProgressCallback?.Invoke(progress);
        }
    }
}
