/*
 * Presents the tools the session employee can take from locker compartments as one selectable
 * entry per master tool. A compartment barcode scan runs the issue command of the matching entry.
 * On finish, each entry's pending quantity is turned into concrete tool displays for the callback.
 * Scan handling is subscribed in the constructor and removed in OnFinished, and a lock serializes
 * scans that arrive on background threads. Cancel hands the callback null instead of a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using ToolControlDevice.Tools;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    public class IssueToolRolledUpSelectVM : AbstractToolDisplayRollupSelectVM<ToolDisplayRollupIssueSelect>
    {
        /// <summary>
        /// Serializes scan handling so two scans arriving together cannot both run an issue command
        /// at once.
        /// </summary>
        private readonly object mScannerLock = new object();
        private readonly Action<List<ToolDisplay>> mCallback;
        /// <summary>
        /// Kept so each rollup can reach every tool display passed in, not only those in its own
        /// group.
        /// </summary>
        private readonly List<ToolDisplay> mToolDisplaysFullList;
        public IssueToolRolledUpSelectVM(string userInstructions, List<ToolDisplay> toolDisplays,
            IDeviceInfo deviceInfo, Action<List<ToolDisplay>> callback) : base(userInstructions, toolDisplays, deviceInfo,
            0, null, null)
        {
            mCallback = callback;
            mToolDisplaysFullList = toolDisplays;
            // The handler runs on a background thread, which is why scan handling takes
            // mScannerLock; OnFinished removes this subscription.
            Info.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScanEvent, ThreadOption.BackgroundThread, true);
        }

        protected override List<ToolDisplayRollupIssueSelect> BuildOptions(List<ToolDisplay> toolDisplays)
        {
            // One certification checker for the session employee is shared by every rollup.
            var certChecker = new IssuedToolCertificationChecker(mDeviceInfo, mDeviceInfo.SessionEmployee.Id);
            // Displays without compartment info are dropped, and the rest are grouped by master
            // tool id, so three compartments holding the same master tool become one rollup with
            // three ToolDisplays; the lambda reads the field when called, not when built.
            return toolDisplays.Where(td => td.CompartmentInfo != null).GroupBy(td => td.MasterTool.Id)
                .Select(
                    g => new ToolDisplayRollupIssueSelect(g.ToList(), mDeviceInfo, certChecker,
                        () => mToolDisplaysFullList)).ToList();
           
        }

        protected override void OnFinished()
        {
            // Pairs with the subscription in the constructor so a finished view no longer reacts
            // to scans.
            Info.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScanEvent);
            base.OnFinished();
        }

        private void OnProcessedScanEvent(UserScanData processedScan)
        {
            // The timer is reset before the IsTop check, so even an ignored scan counts as
            // activity.
            ResetInactivityTimerCommand.Execute(null);
            lock (mScannerLock)
            {
                //if this is NOT the topmost view, ignore the scan (ex:user got a notification whilst scanning)
                if (!IsTop)
                {
                    return;
                }
                // Any scan other than a compartment barcode plays the NoTagFound error, while a
                // compartment barcode whose item is null is ignored without a sound.
                if (processedScan is BarCodeScanData<WcfCompartment> barCodeScan)
                {
                    var compartment = barCodeScan.Item;
                    if (compartment != null)
                    {
                        Log.Write($"Compartment number {compartment.CompartmentNumber} scanned");
                        // Only Normal compartments with an assigned tool go on; any other
                        // compartment plays ToolNotAssignedToCompartment.
                        if (compartment.Type == CompartmentTypes.Normal && compartment.ToolID != null)
                        {
                            //find tool display
                            var matchingRollup = Options.FirstOrDefault(o =>
                                o.ToolDisplays.Any(t => t.Id == compartment.ToolID.Value));
                            // The first rollup with a ToolDisplay whose Id equals the
                            // compartment's ToolID is used.
                            if (matchingRollup != null)
                            {
                                // Scans go through the same issue command as the entry itself, so
                                // its CanExecute rules also apply to scans.
                                if (matchingRollup.IssueCommand.CanExecute(null))
                                {
                                    matchingRollup.IssueCommand.Execute(null);
                                }
                                else
                                {
                                    Log.Write("Cannot issue tool from compartment scan");
                                    Info.EventManager.GetEvent<SoundRequestEvent>()
                                        .Publish(new SoundInfo(SoundFiles.SoundError, GUIStrings.NotAvailable));
                                }
                            }
                            else
                            {
                                Log.Write("Cannot locate item for issue command based on scan value");
                                Info.EventManager.GetEvent<SoundRequestEvent>()
                                    .Publish(new SoundInfo(SoundFiles.SoundError, GUIStrings.NotAvailable));
                            }
                        }
                        else
                        {
                            Log.Write($"Compartment {compartment.CompartmentNumber} {compartment.Type} has no tool assigned");
                            Info.EventManager.GetEvent<SoundRequestEvent>()
                                .Publish(new SoundInfo(SoundFiles.SoundError,
                                    GUIStrings.ToolNotAssignedToCompartment));
                        }

                        
                    }
                    
                }
                else
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>()
                        .Publish(new SoundInfo(SoundFiles.SoundError, GUIStrings.NoTagFound));
                }
            }
        }

        protected override bool FinishCommandCanExecute()
        {
            // Finish is enabled only when at least one rollup has a positive pending quantity.
            return Options.Any(tdr => tdr.PendingIssueQuantity > 0);
        }

        protected override void  FinishCommandExecute()
        {
            // The split is computed before the base finish runs, and only the displays are passed
            // on, so the computed quantities are dropped.
            var toolsToIssue = DetermineToolsToIssue(Options); 
            base.FinishCommandExecute();
            mCallback?.Invoke(toolsToIssue.Select(ti => ti.td).ToList());
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            // Null tells the callback that the user cancelled.
            mCallback?.Invoke(null);
        }

        /// <summary>
        /// Produces (quantity, display) pairs for every rollup with a positive pending quantity,
        /// either from a manual selection or by choosing bins automatically.
        /// </summary>
        internal static List<(decimal qty, ToolDisplay td)> DetermineToolsToIssue(
            List<ToolDisplayRollupIssueSelect> rolledUpList)
        {
            var results = new List<(decimal qty, ToolDisplay td)>();
            var rolledUpListWithQty = rolledUpList.Where(tdr => tdr.PendingIssueQuantity > 0).ToList();
            foreach (var rolled in rolledUpListWithQty)
            {
                if (rolled.ManualSelectedIssueTools != null)
                {
                    // A manual selection takes precedence, and each selected tool is listed with
                    // its full QuantityAvailable rather than a share of PendingIssueQuantity.
                    results.AddRange(rolled.ManualSelectedIssueTools.Select(t =>(t.QuantityAvailable,t)));
                    //we have the manual tools to issue.
                    continue;
                }

                decimal remainingQty = rolled.PendingIssueQuantity;
                // Only tools with no statuses and positive stock are candidates, sorted largest
                // bin first.
                List<ToolDisplay> noStatusTools =
                    rolled.ToolDisplays.Where(td => td.ToolStatusesCollection.Count == 0 && td.QuantityAvailable > 0)
                        .OrderByDescending(td => td.QuantityAvailable).ToList();

                var sum = noStatusTools.Sum(td => td.QuantityAvailable);
                // Too little stock throws. For example, a pending quantity of 8 with bins of 5 and
                // 2 (sum 7) throws, and so does an empty candidate list.
                if (sum < remainingQty)
                {
                    throw new Exception("expected user to have manually selected tools for this case");
                }

                void TakeBinAtIndex(int takeIndex)
                {
                    // This takes only part of a bin when the bin holds more than is still needed.
                    var qtyIssued = Math.Min(remainingQty, noStatusTools[takeIndex].QuantityAvailable);
                    remainingQty -= qtyIssued;
                    results.Add((qtyIssued, noStatusTools[takeIndex]));
                }

                // With one bin, the sum check already guarantees that it covers the whole
                // remaining quantity.
                if (noStatusTools.Count == 1)
                {
                    //only 1 item, just issue all of that remaining quantity
                    results.Add((remainingQty, noStatusTools[0]));
                }
                else
                {
                    // Example with bins 10, 5 and 3. For a pending quantity of 4, bin 10 is
                    // skipped because 5 covers 4, and 4 is taken from bin 5. For a pending
                    // quantity of 12, all of bin 10 is taken; bin 5 is then skipped because 3
                    // covers the remaining 2, and the 2 is taken after the loop.
                    var curIndex = 0;
                    //i want to take the bins which have the smaller quantity in them to give the user the option to remove the least
                    //amount from the machine
                    while (remainingQty > 0 && curIndex < noStatusTools.Count - 1)
                    {
                        //remaining qty to issue >= bin-quantity at current index?
                        if (noStatusTools[curIndex].QuantityAvailable <= remainingQty)
                        {
                            //take bin at current index, increment index, process next
                            TakeBinAtIndex(curIndex);
                            ++curIndex;
                        }
                        else
                        {
                            //is the quantity in the next bin >= remaining qty?
                            if (noStatusTools[curIndex + 1].QuantityAvailable >= remainingQty)
                            {
                                //move to the next bin, we will use that in a future processing step
                                ++curIndex;
                            }
                            else
                            {
                                //we should take this bin, we cannot use the next bin.
                                TakeBinAtIndex(curIndex);
                                ++curIndex;
                            }
                        }
                    }

                    
                    // The loop never processes the last index itself, and a skip only happens when
                    // the next bin covers the remainder, so the bin at curIndex holds enough.
                    if (remainingQty > 0)
                    {
                        //we still have remaining qty to issue.  Take the bin at the current index, it should have a qty greater than our remaining qty
                        TakeBinAtIndex(curIndex);
                    }
                }

            }

            return results;
        }
    }
}
