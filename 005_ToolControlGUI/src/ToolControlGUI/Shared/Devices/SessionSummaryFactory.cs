/*
 * Builds the SessionSummaryOverlayVM shown at the end of each kind of session: tool issue and
 * return, drop-off, pick-up, delivery, receipt, personal tool deletion and restock. Each method
 * counts items from its input, often split into durable, consumable and personal tools. It puts
 * those counts into one or more SummaryBlockInfo entries, each with a label, two sound files and
 * the counts. It then passes the blocks, callbacks, timeout and status and maintenance totals to
 * the overlay constructor. The methods share no state, and each can be called on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using GuiShared;

using ToolControlGUI.PersonalTools;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.InProcess;

using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

using ToolControl.Database.DisplayClasses;

namespace ToolControlGUI.Shared.Devices
{
    public static class SessionSummaryFactory
    {
        /// <summary>
        /// The three showZeroCount and showToolCategoryText flags decide which blocks appear and
        /// whether they show a breakdown. The continue and logout buttons get text only when
        /// continueCallback is supplied.
        /// </summary>
        public static SessionSummaryOverlayVM CreateToolIssueSessionSummaryVM(List<WcfToolChangeUpdate> theUpdate, IDisplayManagerInfo info, List<IToolDisplay> confirmedTools = null, int timeoutSeconds = 5, Action callback = null, Action printReceiptCallback = null, Func<bool> continueCallback = null, bool showToolCategoryText = true, bool showZeroCountIssueBlock = true, bool showZeroCountReturnBlock = true, Func<UserScanData, bool> scanCallback = null, string customText = null, Brush customTextBackground = null)
        {
            // The explicit == false and == true comparisons are needed because the
            // null-conditional chain yields bool?. An update with a null IssuedToolChange or
            // IssuedTool matches neither test, so it is left out of both counts. An update with
            // both issue and return quantities above zero is counted in the issue block and in the
            // return block.
            int numberOfConsumableIssues = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool?.IssueBehavior.IsDurable() == false && t.IssuedToolChange?.QuantityToIssue > 0);
            int numberOfDurableIssues = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool?.IssueBehavior.IsDurable() == true && t.IssuedToolChange?.QuantityToIssue > 0);
            int numberOfConsumableReturns = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool?.IssueBehavior.IsDurable() == false && t.IssuedToolChange?.QuantityToReturn > 0);
            int numberOfDurableReturns = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool?.IssueBehavior.IsDurable() == true && t.IssuedToolChange?.QuantityToReturn > 0);

            var summaryBlocks = new List<SessionSummaryOverlayVM.SummaryBlockInfo>();

            // For example, 2 durable and 3 consumable issues give a total of 5 with a 2/3
            // breakdown, or with null breakdown values when showToolCategoryText is false. When
            // showZeroCountIssueBlock is false and the total is 0, the block is left out.
            if (showZeroCountIssueBlock || (numberOfDurableIssues + numberOfConsumableIssues > 0))
                summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.ToolIssue, SoundFiles.IssueToUserFront, SoundFiles.IssueToUserBack, numberOfDurableIssues + numberOfConsumableIssues, showToolCategoryText ? numberOfDurableIssues : (int?)null, showToolCategoryText ? numberOfConsumableIssues : (int?)null));

            if (showZeroCountReturnBlock || (numberOfDurableReturns + numberOfConsumableReturns > 0))
                summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.ToolReturn, SoundFiles.WelcomePleaseReadFirstSix, SoundFiles.IssuingToSixth, numberOfDurableReturns + numberOfConsumableReturns, showToolCategoryText ? numberOfDurableReturns : (int?)null, showToolCategoryText ? numberOfConsumableReturns : (int?)null));

            // A null or empty confirmedTools list skips the confirm block entirely.
            if (confirmedTools?.Count > 0)
            {
                // Items that are not ToolDisplay give null and fall into neither the durable nor
                // the consumable count. The personal count is taken separately through
                // IsPersonalTool, and the block total is the sum of all three counts.
                var confirmedObjects = confirmedTools.Count(t => (t as ToolDisplay)?.MasterTool.IssueBehavior.IsDurable() == true);
                var confirmedLooseConsumables = confirmedTools.Count(t => (t as ToolDisplay)?.MasterTool.IssueBehavior.IsDurable() == false);
                var confirmedPersonalTools = confirmedTools.Count(t => t.IsPersonalTool);

                summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Confirm, SoundFiles.ReadyToConfirm, SoundFiles.HaveToConfirm, confirmedObjects + confirmedLooseConsumables + confirmedPersonalTools, confirmedObjects, confirmedLooseConsumables, confirmedPersonalTools));
            }


            // These are totals over every update in the list, not per tool. They feed the
            // overlay's status and maintenance quantities rather than a summary block.
            int statusCount = theUpdate.SelectMany(u => u.ToolStatusChanges).Count();
            int maintCount = theUpdate.SelectMany(u => u.ToolMaintenanceChanges).Count();

            // When continueCallback is null, continueText and logoutText are both passed as null.
            return new SessionSummaryOverlayVM(
                summaryBlocks,
                info: info,
                statusChangeQty: statusCount,
                maintQty: maintCount,
                timeoutSeconds: timeoutSeconds,
                callback: callback,
                printReceiptCallback: printReceiptCallback,
                continueText: continueCallback != null ? GUIStrings.CONTINUE_ALL_CAPS : null,
                continueCallback: continueCallback,
                logoutText: continueCallback != null ? GUIStrings.LOGOUT_ALL_CAPS : null,
                scanCallback: scanCallback,
                customText: customText,
                customTextBackground: customTextBackground
            );
        }

        /// <summary>
        /// Personal tools are counted only through IsPersonalTool. Non-personal tools are split by
        /// durability only if they are DropOffToolDisplay. A non-personal tool of any other type
        /// appears only in the tools.Count() total. Example: 5 tools, 1 personal, 3
        /// DropOffToolDisplay (2 durable) and 1 other give a total of 5, with 2 durable, 1
        /// consumable and 1 personal.
        /// </summary>
        public static SessionSummaryOverlayVM CreateToolDropOffSessionSummaryVM(List<IDropOffToolDisplay> tools, IDisplayManagerInfo info, Func<bool> continueCallback, Action printReceiptCallback = null, int timeoutSeconds = 10, Action callback = null)
        {
            int confirmedPersonalTools = tools.Where(x => x.IsPersonalTool).Count();
            int durableTools = 0, consumableTools = 0, statusChangeCount = 0;
            foreach (IDropOffToolDisplay tool in tools.Where(x => !x.IsPersonalTool))
            {
                if (tool is DropOffToolDisplay dtool)
                {
                    if (IssueBehaviorHelper.IsDurable(dtool.MasterTool.IssueBehavior)) durableTools++;
                    else consumableTools++;
                    // Only status entries flagged IsChanged add to the status change quantity.
                    statusChangeCount += dtool.ToolStatusesCollection.Where(x => x.IsChanged).Count();
                }
            }

            // These positional arguments follow the order of the named arguments in
            // CreateToolIssueSessionSummaryVM. The maintenance quantity is fixed at 0 and the last
            // two optional values are null.
            return new SessionSummaryOverlayVM(
                new List<SessionSummaryOverlayVM.SummaryBlockInfo> { new SessionSummaryOverlayVM.SummaryBlockInfo (
                    GUIStrings.DroppedOff,
                    SoundFiles.YouCanModifyTheToolsIfIt,
                    SoundFiles.ReadPromptThatReadsSelectTools,
                    tools.Count(),
                    durableTools,
                    consumableTools,
                    confirmedPersonalTools
               )},
                info,
                statusChangeCount,
                0,
                timeoutSeconds,
                callback,
                printReceiptCallback,
                GUIStrings.CONTINUE_ALL_CAPS,
                continueCallback,
                GUIStrings.LOGOUT_ALL_CAPS,
                null,
                null);
        }

        /// <summary>
        /// Builds two blocks without a durability breakdown: the number of bags, and the total of
        /// NumberOfToolsInBag across all bags. For example, bags holding 3 and 4 tools give counts
        /// of 2 and 7. Both blocks use the same two sound files, and the status and maintenance
        /// quantities are 0.
        /// </summary>
        public static SessionSummaryOverlayVM CreateToolPickUpSessionSummaryVM(List<ToolDisplayBag> bags, IDisplayManagerInfo info, Func<bool> continueCallback, Action printReceiptCallback = null, int timeoutSeconds = 10, Action callback = null)
        {
            var summaryBlocks = new List<SessionSummaryOverlayVM.SummaryBlockInfo>();
            summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(
                    GUIStrings.Bags_ShortLabel,
                    SoundFiles.ReadCodeThatSays,
                    SoundFiles.Sec,
                    bags.Count(),
                    customText: GUIStrings.CustomPickedUpBags
               ));

            summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(
                    GUIStrings.Tools,
                    SoundFiles.ReadCodeThatSays,
                    SoundFiles.Sec,
                    bags.Sum(bag => bag.NumberOfToolsInBag),
                    customText: GUIStrings.CustomPickedUpTools
               ));


            return new SessionSummaryOverlayVM(
                    summaryBlocks,
                    info,
                    0,
                    0,
                    timeoutSeconds,
                    callback,
                    printReceiptCallback,
                    GUIStrings.CONTINUE_ALL_CAPS,
                    continueCallback,
                    GUIStrings.LOGOUT_ALL_CAPS,
                    null,
                    null);
        }

        /// <summary>
        /// Counts exactly as CreateToolDropOffSessionSummaryVM does and differs only in its block
        /// label and sound files.
        /// </summary>
        public static SessionSummaryOverlayVM CreateToolDeliverySessionSummaryVM(List<IDropOffToolDisplay> tools, IDisplayManagerInfo info, Func<bool> continueCallback, Action printReceiptCallback = null, int timeoutSeconds = 10, Action callback = null)
        {
            int confirmedPersonalTools = tools.Where(x => x.IsPersonalTool).Count();
            int durableTools = 0, consumableTools = 0, statusChangeCount = 0;
            foreach (IDropOffToolDisplay tool in tools.Where(x => !x.IsPersonalTool))
            {
                if (tool is DropOffToolDisplay dtool)
                {
                    if (IssueBehaviorHelper.IsDurable(dtool.MasterTool.IssueBehavior)) durableTools++;
                    else consumableTools++;
                    statusChangeCount += dtool.ToolStatusesCollection.Where(x => x.IsChanged).Count();
                }
            }

            return new SessionSummaryOverlayVM(
                new List<SessionSummaryOverlayVM.SummaryBlockInfo> { new SessionSummaryOverlayVM.SummaryBlockInfo (
                    GUIStrings.Delivered,
                    SoundFiles.ReadToolsThatSayDelivered,
                    SoundFiles.ReviewSummaryslashContinuePullOutYourToolConfirmation,
                    tools.Count(),
                    durableTools,
                    consumableTools,
                    confirmedPersonalTools
               )},
                info,
                statusChangeCount,
                0,
                timeoutSeconds,
                callback,
                printReceiptCallback,
                GUIStrings.CONTINUE_ALL_CAPS,
                continueCallback,
                GUIStrings.LOGOUT_ALL_CAPS,
                null,
                null);
        }

        /// <summary>
        /// Every tool in the list is classified by durability, and personal tools come only from
        /// personalToolCount, which is added to the total. Example: 4 tools (3 durable) and
        /// personalToolCount 2 give a total of 6, split 3/1/2. No status or maintenance quantities
        /// are reported.
        /// </summary>
        public static SessionSummaryOverlayVM CreateToolReceiptSessionSumaryVM(List<WcfToolDisplay> tools, IDisplayManagerInfo info, int personalToolCount, Func<bool> continueCallback, Action printReceiptCallback = null, int timeoutSeconds = 10, Action callback = null)
        {
            int durableTools = 0, consumableTools = 0;
            foreach (WcfToolDisplay tool in tools)
            {
                // Dereferences MasterTool for every item, so each WcfToolDisplay is expected to
                // carry one.
                if (tool.MasterTool.IssueBehavior.IsDurable()) durableTools++; else consumableTools++;
            }

            var blocks = new List<SessionSummaryOverlayVM.SummaryBlockInfo>() { new SessionSummaryOverlayVM.SummaryBlockInfo(
                GUIStrings.Received, SoundFiles.ReadToolsThatSayReceived, SoundFiles.ReviewSummaryslashContinuePullOutYourToolConfirmation, tools.Count() + personalToolCount, durableTools, consumableTools, personalToolCount)} ;

            return new SessionSummaryOverlayVM(
               blocks,
                info,
                    0,
                    0,
                    timeoutSeconds,
                    callback,
                    printReceiptCallback,
                    ToolControlSystem.LocalizedText.GUIStrings.CONTINUE_ALL_CAPS,
                    continueCallback,
                    ToolControlSystem.LocalizedText.GUIStrings.LOGOUT_ALL_CAPS,
                    null,
                    null);
        }

        /// <summary>
        /// Every deleted tool is reported as personal, and the durable and consumable counts stay
        /// 0. Here toolCount and tools.Count() are the same value. No print-receipt callback is
        /// passed to the overlay.
        /// </summary>
        public static SessionSummaryOverlayVM CreatePersonalToolsDeletedSessionSummaryVM(List<DropOffPersonalTool> tools, IDisplayManagerInfo info, Func<bool> continueCallback, int timeoutSeconds = 15, Action callback = null)
        {
            int toolCount = tools.Count();
            int durableTools = 0, consumableTools = 0, statusChangeCount = 0;

            return new SessionSummaryOverlayVM(
                new List<SessionSummaryOverlayVM.SummaryBlockInfo> { new SessionSummaryOverlayVM.SummaryBlockInfo (
                    GUIStrings.Deleted,
                    SoundFiles.Deselected,
                    SoundFiles.TheUserHasBulkDeletedTheTools,
                    tools.Count(),
                    durableTools,
                    consumableTools,
                    toolCount
               )},
                info,
                statusChangeCount,
                0,
                timeoutSeconds,
                callback,
                null,
                GUIStrings.CONTINUE_ALL_CAPS,
                continueCallback,
                GUIStrings.LOGOUT_ALL_CAPS,
                null,
                null);
        }

        /// <summary>
        /// The caller supplies both quantities directly. The single block has no breakdown and uses
        /// a literal label rather than a GUIStrings entry. No print-receipt callback is passed to
        /// the overlay.
        /// </summary>
        public static SessionSummaryOverlayVM CreateRestockSessionSummaryVM(int restockQty, int statusChangeQty, IDisplayManagerInfo info, Func<bool> continueCallback, int timeoutSeconds = 15, Action callback = null)
        {
            var summaryBlocks = new List<SessionSummaryOverlayVM.SummaryBlockInfo>();

            summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo("Restocked", SoundFiles.ReadToolsThatSayReceived, SoundFiles.ReviewSummaryslashContinuePullOutYourToolConfirmation, restockQty));

            return new SessionSummaryOverlayVM(
                summaryBlocks,
                info,
                statusChangeQty,
                0,
                timeoutSeconds,
                callback,
                null,
                GUIStrings.CONTINUE_ALL_CAPS,
                continueCallback,
                GUIStrings.LOGOUT_ALL_CAPS,
                null,
                null);
        }
    }
}
