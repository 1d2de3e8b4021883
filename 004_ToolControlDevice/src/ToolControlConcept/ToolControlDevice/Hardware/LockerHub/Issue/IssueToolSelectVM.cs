/*
 * Tool-selection screen for issuing from a locker hub, with two checks. Each selection must pass a
 * certification check, and the finished selection must pass a status-lockout check. Single picks,
 * and select-all one tool at a time, go through SelectWithCertificationCheck, which pauses the
 * inactivity timer while the asynchronous check runs. Finishing hands the selection to
 * IssueCheckStatusLockoutVM, which either lets the base finish go ahead or has the locked-out
 * items cleared from the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlGUI.Tools.DisplayClasses;
using GuiShared;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using Common;
using Common.EventAggregator.Events;
using ToolControl.Database.DisplayClasses;
using GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    internal class IssueToolSelectVM : AbstractLockerHubToolSelectVM
    {
        private int mInactivityTimeoutSeconds;
        private readonly IssuedToolCertificationChecker mCertificationChecker;
        private readonly List<ToolDisplay> mFullToolList;

        internal IssueToolSelectVM(IDeviceInfo info, List<ToolDisplay> tools, List<ToolDisplay> preselectedTools, List<ToolDisplay> fullToolList,
            bool supportsScanToSelect, Action<List<ToolDisplay>> callback, int inactivityTimeoutSeconds = 0)
            : base(info, GUIStrings.ToolIssue, tools, preselectedTools, supportsScanToSelect, callback, inactivityTimeoutSeconds)
        {
            mInactivityTimeoutSeconds = inactivityTimeoutSeconds;
            mFullToolList = fullToolList;
            // The checker is bound to the employee logged in when the screen is built.
            mCertificationChecker = new IssuedToolCertificationChecker(info, info.CurrentEmployee.Id);
        }

        private void SelectWithCertificationCheck(ToolDisplay tool, Action callback=null)
        {
            PauseInactivityTimer();

            mCertificationChecker.Check
            (
                tool,
                mInactivityTimeoutSeconds,
                allow =>
                {
                    if (allow)
                    {
                        // Calls the base implementation directly, so the override below is not
                        // re-entered and no second certification check is started.
                        base.SelectCommandExecute(tool);
                    }
                    else
                    {
                        Log.Write(string.Format("Certification check failed for Tool/Master {0}/{1}",
                            tool.Id, tool.MasterTool.Id));
                    }

                    // The timer resumes whether or not the check passed, and callback runs
                    // afterwards, which lets select-all chain the next tool.
                    ResetInactivityTimerCommand?.Execute(null);

                    callback?.Invoke();
                }
            );
        }

        protected override void SelectCommandExecute(ToolDisplay tool)
        {
            if (tool != null)
            {
                SelectWithCertificationCheck(tool);
            }
        }
        
        protected override void SelectAllCommandExecute()
        {
            // Dequeuing only from the completion callback keeps the checks strictly sequential:
            // the next tool's check starts only when the previous one has finished.
            var toolSelectQueue = new Queue<ToolDisplay>(NotSelectedCollection.Except(SelectedCollection));
            ProcessSelect();

            void ProcessSelect()
            {
                if (toolSelectQueue.Count > 0)
                {
                    var nextTool = toolSelectQueue.Dequeue();
                    SelectWithCertificationCheck(nextTool, ProcessSelect);
                }
            }
        }
        protected override void FinishCommandExecute()
        {
            // An empty selection does nothing, so the lockout check and the base finish never
            // receive an empty list.
            if (SelectedCollection.Count == 0) return;
            
            void HandleLockedOutTools(List<ToolDisplay> lockedOutTools)
            {
                foreach (var lockedOutTool in lockedOutTools)
                {
                    // Removes each locked-out tool or flagged kit from the selection. Finish is
                    // not retried here, so the user has to finish again.
                    ClearCommandExecute(lockedOutTool);
                }
            }
            
            IssueCheckStatusLockoutVM.HandleCheckForIssuedLockOutStatus
            (
                SelectedCollection.ToList(),
                mFullToolList,
                mDeviceInfo, 
                () => // ContinueCallback 
                {
                    base.FinishCommandExecute(); 
                },
                HandleLockedOutTools // CancelCallback
            );
        }

        protected override void OnProcessedScanWillSelect()
        {
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.IssueTool));
        }
    }
}
