/*
 * Keeps the pending issue for one rolled up tool line, driven by two commands. IssueCommand grows
 * the pending choice by one unit or by one picked tool. Every step waits for the certification
 * check and then the status lock out check, and is dropped without a message if either refuses.
 * Each accepted step and ClearCommand go through SetPending, which replaces both the pending
 * quantity and the picked tools and raises the change for PendingIssueQuantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GuiShared;
using ToolControlDevice.Tools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    //  A rolled up line to issue from: each Issue adds one to the quantity taken from the tools without a status, or, where the
    //  tools are not alike (ToolDisplay.SetNeedsUniqueResolution), the tool the user picks; each passes the certification and
    //  status lock out checks first. Clear drops what was chosen
    public class ToolDisplayRollupIssueSelect : ToolDisplayRollup
    {
        private readonly IssuedToolCertificationChecker mCertificationChecker;
        private readonly Func<List<ToolDisplay>> mFullToolList;
        private readonly bool mNeedsUniqueResolution;
        private decimal mPendingIssueQuantity;

        internal ToolDisplayRollupIssueSelect(List<ToolDisplay> toolDisplays, IDeviceInfo deviceInfo, IssuedToolCertificationChecker certificationChecker,
            Func<List<ToolDisplay>> fullToolList)
            : base(toolDisplays, deviceInfo)
        {
            mCertificationChecker = certificationChecker;
            mFullToolList = fullToolList;
            // Decided once from the tools given here; it picks which of the two modes the commands
            // use.
            mNeedsUniqueResolution = ToolDisplay.SetNeedsUniqueResolution(toolDisplays);
            IssueCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.ToolSelect_SelectCommand, HandlerType.Feedback, true)
            {
                CanExecuteDelegate = x => IssueCommandCanExecute(),
                ExecuteDelegate = x => IssueCommandExecute()
            };
            ClearCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.ToolSelect_ClearCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => SetPending(0, null)
            };
        }

        public ICommand IssueCommand { get; }
        public ICommand ClearCommand { get; }
        public decimal PendingIssueQuantity => mPendingIssueQuantity;
        /// <summary>
        /// Set only in the picking mode; null in the quantity mode and after Clear.
        /// </summary>
        public List<ToolDisplay> ManualSelectedIssueTools { get; private set; }

        /// <summary>
        /// Tools with something available that are not yet picked; these are offered in the picker
        /// and gate IssueCommand.
        /// </summary>
        private List<ToolDisplay> NotSelectedTools => ToolDisplays.Where(td => td.QuantityAvailable > 0
            && (ManualSelectedIssueTools == null || !ManualSelectedIssueTools.Contains(td))).ToList();

        /// <summary>
        /// Sums availability over tools with no status: tools with 2 and 1 available and no status
        /// give 3.
        /// </summary>
        private decimal NoStatusQuantity => ToolDisplays.Where(td => td.ToolStatusesCollection.Count == 0).Sum(td => td.QuantityAvailable);

        private bool IssueCommandCanExecute()
        {
            // In the quantity mode with NoStatusQuantity 3, the command runs at pending 0, 1 and 2
            // and is off at 3.
            return mNeedsUniqueResolution ? NotSelectedTools.Count > 0 : mPendingIssueQuantity < NoStatusQuantity;
        }

        private void IssueCommandExecute()
        {
            if (mNeedsUniqueResolution)
            {
                new UniqueToolSelectVM(GUIStrings.LockerHubSelectIssuedToolsPrompt, mDeviceInfo, new ToolDisplayRollup(NotSelectedTools, mDeviceInfo), tool =>
                {
                    if (tool != null)
                    {
                        Check(tool, () =>
                        {
                            // The pending quantity is the sum of the picked tools' availability:
                            // picks with 1 and 2 available give 3.
                            var selected = (ManualSelectedIssueTools ?? new List<ToolDisplay>()).Append(tool).ToList();
                            SetPending(selected.Sum(t => t.QuantityAvailable), selected);
                        });
                    }
                }).Launch();
            }
            else
            {
                // The first available tool without a status stands for the unit in the checks;
                // Math.Min keeps the pending count at most NoStatusQuantity.
                var tool = ToolDisplays.First(td => td.ToolStatusesCollection.Count == 0 && td.QuantityAvailable > 0);
                Check(tool, () => SetPending(Math.Min(mPendingIssueQuantity + 1, NoStatusQuantity), null));
            }
        }

        private void Check(ToolDisplay tool, Action allowed)
        {
            mCertificationChecker.Check(tool, 0, allow =>
            {
                if (allow)
                {
                    // A refused check calls nothing back, so the pending state stays as it was.
                    IssueCheckStatusLockoutVM.HandleCheckForIssuedLockOutStatus(new List<ToolDisplay> { tool }, mFullToolList(), mDeviceInfo, allowed, x => { });
                }
            });
        }

        private void SetPending(decimal quantity, List<ToolDisplay> manualSelectedIssueTools)
        {
            ManualSelectedIssueTools = manualSelectedIssueTools;
            mPendingIssueQuantity = quantity;
            OnPropertyChanged(nameof(PendingIssueQuantity));
        }
    }
}
