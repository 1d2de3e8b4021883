/*
 * Commits the changes of a crib session's tools on a background task and reports the outcome to a
 * callback as CommitProcessResults. Commit stops early on a cancel finish type or a failed
 * pre-commit check; otherwise it gathers every changed tool from both lists, groups them by device
 * location and runs one updater per group with a shared timestamp. The failure action runs on a
 * refused pre-check, on cancel when invokeFailedActionOnCancel is set, and on the background
 * task's error path, before the callback gets a GeneralExceptionFromApp result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ToolCrib
{
    public class ToolCribTransactionCommitProcess
    {
        private readonly List<ToolDisplay> mTools;
        private readonly List<IToolDisplay> mConfirmedTools;
        private readonly IDisplayManagerInfo mInfo;
        private readonly int? mLocalLocationId;
        private readonly WcfEmployee mEmployee;
        private readonly Func<ConditionInfo> mPreCommitIsValidAction;
        private readonly Action mCommitFailedAction;
        private readonly bool mDeactivateKitChildren;
        private readonly bool mRunPreCommitCheck;
        private readonly bool mInvokeFailedActionOnCancel;

        public ToolCribTransactionCommitProcess(List<ToolDisplay> tools, List<IToolDisplay> confirmedTools, IDisplayManagerInfo info, int? localLocationId, WcfEmployee employee, WcfConfig config, Func<ConditionInfo> preCommitIsValidAction = null, Action commitFailedAction = null,
            bool deactivateKitChildren = true, bool runPreCommitCheck = true, bool invokeFailedActionOnCancel = true)
        {
            mTools = tools;
            // A null confirmed list is replaced by an empty one, so the merge in Commit needs no
            // null check.
            mConfirmedTools = confirmedTools ?? new List<IToolDisplay>(0);
            mInfo = info;
            mLocalLocationId = localLocationId;
            mEmployee = employee;
            mPreCommitIsValidAction = preCommitIsValidAction;
            mCommitFailedAction = commitFailedAction;
            mDeactivateKitChildren = deactivateKitChildren;
            mRunPreCommitCheck = runPreCommitCheck;
            mInvokeFailedActionOnCancel = invokeFailedActionOnCancel;
        }

        public void Start(Action<CommitProcessResults> callback, OverlayFinishTypes finishType = OverlayFinishTypes.Success)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolCribTransactionCommitProcess_Start, mInfo, () =>
            {
                callback?.Invoke(Commit(finishType));
            }, () =>
            {
                mCommitFailedAction?.Invoke();
                callback?.Invoke(new CommitProcessResults(new ConditionInfo(ConditionCodes.GeneralExceptionFromApp, ConditionLocations.ToolCribTransactionCommitProcess_Start), null, null, null));
            });
        }

        private CommitProcessResults Commit(OverlayFinishTypes finishType)
        {
            if (finishType.IsCancelled())
            {
                Log.Write("Transaction cancelled, nothing committed");
                if (mInvokeFailedActionOnCancel)
                {
                    mCommitFailedAction?.Invoke();
                }
                return new CommitProcessResults(new ConditionInfo(ConditionCodes.UserCanceled, ConditionLocations.ToolCribTransactionCommitProcess_Start), null, null, null);
            }

            // The check runs only when enabled and supplied; a null result counts as passing, as
            // does NoError.
            ConditionInfo preCommitResult = mRunPreCommitCheck ? mPreCommitIsValidAction?.Invoke() : null;
            if (preCommitResult != null && preCommitResult.Condition != ConditionCodes.NoError)
            {
                Log.Write($"Transaction not committed, pre commit check result = {preCommitResult}");
                // A refused check always calls the failure action, whatever the cancel setting.
                mCommitFailedAction?.Invoke();
                return new CommitProcessResults(preCommitResult, null, null, null);
            }

            // One timestamp for every update in this commit, across all device locations.
            DateTime logTime = DateTime.UtcNow;
            // Only confirmed tools that are ToolDisplay instances take part, and Distinct removes
            // a tool that appears in both lists.
            List<ToolDisplay> changedTools = mTools.Concat(mConfirmedTools.OfType<ToolDisplay>()).Where(t => t.IsChanged).Distinct().ToList();
            List<WcfToolChangeUpdate> updates = new List<WcfToolChangeUpdate>();
            LogInfo logInfo = null;

            // Tools at device locations 3, 3 and 8 give two groups and two updater runs. If a
            // later group fails, the earlier groups have already been run.
            foreach (IGrouping<int, ToolDisplay> deviceTools in changedTools.GroupBy(t => t.ToolInfo.DeviceLocationID))
            {
                List<WcfToolChangeUpdate> deviceUpdates = deviceTools.Select(t => t.WcfUpdate(logTime, mEmployee)).ToList();
                if (mDeactivateKitChildren)
                {
                    ToolChangeUpdaterFactory.CheckUpdatesForDeactivatingKitChildren(mInfo, deviceUpdates);
                }
                Log.Write($"Committing {deviceUpdates.Count} tool changes for device location {deviceTools.Key} by employee {mEmployee?.Id}");
                // logInfo is overwritten per group, so the result holds the last group's log info,
                // or null when nothing changed.
                logInfo = ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, deviceUpdates, deviceTools.Key, mLocalLocationId);
                updates.AddRange(deviceUpdates);
            }

            // With no changed tools this still returns Success, with an empty update list.
            return new CommitProcessResults(new ConditionInfo(ConditionCodes.Success, ConditionLocations.ToolCribTransactionCommitProcess_Start), updates, logInfo, null);
        }
    }
}
