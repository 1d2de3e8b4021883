/*
 * Drives the screen where a user confirms which tools are really in a tracking bag. A static flag
 * guarded by a shared lock lets only one such confirmation run at a time, and a second one
 * finishes itself as soon as it is activated. Accepting with every tool confirmed sends the result
 * straight away. Otherwise the user chooses to leave the rest in the bag, give the missing tools a
 * status first, or cancel. ProcessToolsInBag maps the chosen displays back to the bag's
 * tool-in-process records, sends one confirm call between a login and a logout, invokes the
 * optional callback with the confirmed tools and closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.InProcess {
    public class TrackingBagConfirmContentsVM : ToolSelectVM<IToolDisplay> {
        /// <summary>
        /// Shared by all instances: mIsActive records whether any confirmation screen is currently
        /// open.
        /// </summary>
        private static readonly object mLockObject = new object();
        private static bool mIsActive = false;

        private readonly ToolDisplayBag mTrackingBag;
        private readonly System.Action<List<IToolDisplay>> mCallback;
        /// <summary>
        /// True only for the instance that set mIsActive, so a rejected duplicate that finishes
        /// does not clear the flag held by the open screen.
        /// </summary>
        private bool mIsActiveLocal;

        public TrackingBagConfirmContentsVM(
            IEnumerable<IToolDisplay> bagTools,
            ToolDisplayBag trackingBagDisplay,
            IDisplayManagerInfo info,
            System.Action<List<IToolDisplay>> callback = null)
            : base(
                info,
                $"{GUIStrings.Confirm}: {GUIStrings.TrackingBag} ({trackingBagDisplay.IssuedToolDescriptionString})",
                GUIStrings.Waiting, GUIStrings.Confirmed, GUIStrings.Accept, bagTools) {
            // Kept so the selected displays can be mapped back to the bag's tool-in-process
            // records when results are sent.
            mTrackingBag = trackingBagDisplay;
            mCallback = callback;

            Log.Write($"Request to confirm {NotSelectedCollection.Count} tools in bag");
        }

        public override void Activate() {
            base.Activate();
            lock (mLockObject) {
                // Another instance already holds the flag, so this one closes at once; because its
                // mIsActiveLocal is still false, its OnFinished leaves the shared flag alone.
                if (mIsActive) {
                    Log.Write("Received request to launch while another confirm overlay is active ... immediately cancelling request");
                    OnFinished();
                }
                else {
                    mIsActive = true;
                    mIsActiveLocal = true;

                    // Only the instance that wins the flag plays the confirmation prompt.
                    Info.EventManager.GetEvent<SoundRequestEvent>()
                        .Publish(new SoundInfo(SoundFiles.ConfirmTrackingContainerContents, GUIStrings.ConfirmTrackingContainerContents));
                }
            }
        }

        protected override void OnFinished() {
            lock (mLockObject) {
                // Only the owning instance resets the shared flag; a second call does nothing
                // because the local flag is cleared at the same time.
                if (mIsActiveLocal) {
                    mIsActive = false;
                    mIsActiveLocal = false;
                }
            }
            base.OnFinished();
        }

        protected override void AcceptResults() {
            Log.Write("User input");
            // Any unconfirmed tool leads to a choice whose ids 1 to 3 match the cases in
            // OnUnconfirmedToolsOptionSelected.
            if (NotSelectedCollection.Count > 0) {
                var options = new List<SelectableScreenObject> {
                    new SelectableScreenObject(1, GUIStrings.LeaveUnconfirmedToolsInBag, false),
                    new SelectableScreenObject(2, GUIStrings.ToolsAreMissingSetStatus, false),
                    new SelectableScreenObject(3, $"{GUIStrings.Cancel}: {GUIStrings.Process}", false)
                };

                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.TrackingBagScanContentsNotConfirmAction, Info,
                    () => {
                        new MultiItemSelectVM(Info, GUIStrings.UnconfirmedToolsAreInBag, options,
                            OnUnconfirmedToolsOptionSelected,
                            false, false, false, 2, 2, false, null, HorizontalAlignment.Center,
                            VerticalAlignment.Center, 0, false).Launch();
                    });
            }
            else {
                // Every tool is confirmed, so there is nothing to mark as missing.
                ProcessToolsInBag(false);
            }
        }

        private void OnUnconfirmedToolsOptionSelected(List<IScreenObject> obj) {
            // A null or empty selection matches no case and leaves this screen open.
            switch (obj?.FirstOrDefault()?.Id) {
                case 1: {
                    Log.Write("User selected leave tools in bag");
                    ProcessToolsInBag(false);
                    break;
                }
                case 2: {
                    Log.Write("User selected missing tools, set status");
                    // Only ToolDisplay entries can take a status, so unconfirmed personal tools
                    // are left out of this dialog; processing continues only through
                    // OnSetStatusResult.
                    new ToolStatusAssignToListVM(NotSelectedCollection
                            .Where(t => t is ToolDisplay)
                            .Select(t => t as ToolDisplay)
                            .ToList(),
                            Info, 
                            onAccepted: OnSetStatusResult)
                        .Launch();
                    break;
                }
                case 3: {
                    Log.Write("User selected cancel");
                    OnFinished();
                    break;
                }
            }
        }

        private void OnSetStatusResult(bool accepted) {
            Log.Write($"User set status accepted was {accepted}");
            // If the status dialog is declined, nothing is sent and this screen stays open for
            // another choice.
            if (accepted) {
                ProcessToolsInBag(true);
            }
        }

        private void ProcessToolsInBag(bool includeUnconfirmedTools) {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.TrackingBagScanContentsScan, Info, () => {
                // Personal tools are matched by PersonalToolId and other tools by ToolID. First
                // throws if the bag holds no match, and any other display type throws
                // NotSupportedException; either happens inside the exception handler and before
                // the service call, so nothing is sent.
                List<WcfToolInProcess> GetToolsFrom(IEnumerable<IToolDisplay> tds) =>
                    tds.Select(c =>
                        c is PersonalTools.DropOffPersonalTool pc
                            ? mTrackingBag.ToolsInProcess.First(tip => tip.PersonalToolId == pc.PersonalTool.Id)
                            : c is ToolDisplay tc
                                ? mTrackingBag.ToolsInProcess.First(tip => tip.ToolID == tc.Id)
                                : throw new System.NotSupportedException()).ToList();
                
                var tipUpdates = GetToolsFrom(SelectedCollection);
                List<WcfToolInProcess> notInBagUpdates;
                List<WcfToolStatusUpdate> statusUpdates;
                if (includeUnconfirmedTools) {
                    // One timestamp is shared by every status change built in this call.
                    var eventTime = System.DateTime.UtcNow;
                    notInBagUpdates = GetToolsFrom(NotSelectedCollection);
                    // Status changes are built only for ToolDisplay entries, while notInBagUpdates
                    // also holds unconfirmed personal tools.
                    statusUpdates = NotSelectedCollection
                        .Where(t => t is ToolDisplay)
                        .SelectMany(td => ((ToolDisplay) td).WcfUpdate(eventTime, Info.CurrentEmployee).ToolStatusChanges)
                        .ToList();
                }
                else {
                    statusUpdates = new List<WcfToolStatusUpdate>();
                    notInBagUpdates = new List<WcfToolInProcess>();
                }

                // The service calls run under the current employee's badge login; ConfirmTools
                // receives the ids of the confirmed and not-in-bag records plus the status
                // changes.
                Info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.TrackingBagScanContentsScan, () => {
                    Info.ServiceInterface.LogIn(AuthenticationCredentialTypes.EmployeeBadge, Info.CurrentEmployee.GetBadge());
                    Info.ServiceInterface.ConfirmTools(tipUpdates.Select(tip => tip.Id).ToList(),
                        notInBagUpdates.Select(tip => tip.Id).ToList(), statusUpdates);
                    Info.ServiceInterface.LogOut();
                }, false, true);
                
                // The callback receives the confirmed displays before the screen closes, and
                // closing releases the shared flag.
                mCallback?.Invoke(SelectedCollection.ToList());
                OnFinished();
            });
        }
    }
}
