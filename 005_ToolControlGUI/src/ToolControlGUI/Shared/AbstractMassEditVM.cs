/*
 * Base flow for a mass edit. Execute loads the items on a short-lived database connection and lets
 * a subclass pre-process or reject them. It then records counts for the confirmation prompt and
 * asks the user to confirm. Acceptance may lead to a second prompt, after which only supported
 * items are sent in a background task with progress reporting. SendMassUpdatesToService gives
 * subclasses batching in groups of 250, collecting a failure entry per failed call instead of
 * stopping at the first.
 */
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using Log = Common.Log;

namespace ToolControlGUI.Shared
{
    public abstract partial class AbstractMassEditVM<T_REQUEST> : AbstractProgressLogVM, ILaunchAndExecute
        where T_REQUEST : IMassEditRequest
    {
        protected T_REQUEST mEditRequest;
        protected bool mHasUnsupportedUpdate = false;
        /// <summary>
        /// -1 until SaveStatsForPrompt runs; afterwards it counts only supported items.
        /// </summary>
        protected int mItemCount = -1;
        /// <summary>
        /// -1 until SaveStatsForPrompt runs; 0 when no item is unsupported.
        /// </summary>
        protected int mUnsupportedItemCount = -1;

        public AbstractMassEditVM(T_REQUEST editRequest, string userInstructions, IDisplayManagerInfo info) : base(userInstructions, info)
        {
            this.mEditRequest = editRequest;
        }

        /// <summary>Execute is called via ILaunchAndExecute.Launch</summary>
        public virtual void Execute()
        {
            List<IMassEditItem> massEditItems;

            // The connection is disposed before prompting, so it is not held open while the user
            // decides.
            using (DbConnection dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                massEditItems = MassEditItemsGetter(dbConnection);
            }

            // A false result cancels the command without any prompt.
            if (PerformAdditionalProcessingToListOfUpdates(massEditItems))
            {
                SaveStatsForPrompt(massEditItems);
                PromptUserToConfirmOperation(massEditItems);
            }
            else
                CancelCommandExecute();
        }

        public abstract List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection);
        /// <summary>
        /// Allows descendants to add behavior at beginning of MassEdit or to remove cases from a mass edit (put in error list) if needed.
        /// </summary>
        /// <param name="massEditItems">List of items to process.</param>
        /// <returns>True if processed successfully; false if there was an error</returns>
        protected virtual bool PerformAdditionalProcessingToListOfUpdates(List<IMassEditItem> massEditItems) { return true; }
        protected virtual void SaveStatsForPrompt(List<IMassEditItem> updates)
        {
            // Example: 10 items with 3 unsupported give mHasUnsupportedUpdate true,
            // mUnsupportedItemCount 3 and mItemCount 7.
            mHasUnsupportedUpdate = updates.Any(u => u.IsUnsupportedRequest);
            mItemCount = updates.Count;
            mUnsupportedItemCount = 0;
            if (mHasUnsupportedUpdate)
            {
                mUnsupportedItemCount = updates.Count(dt => dt.IsUnsupportedRequest);
                mItemCount -= mUnsupportedItemCount;
            }
        }
        protected abstract string GetUserPromptToConfirm();
        protected virtual string GetAdditionalPromptString()
        {
            return null;
        }

        /// <summary>
        /// Callback for the first confirmation; rejecting it ends the operation through
        /// base.OnFinished.
        /// </summary>
        protected void OnUserConfirmResponse(bool accepted, List<IMassEditItem> updates)
        {
            Log.Write(string.Format("User response: {0}", accepted));

            if (accepted)
            {
                string additionalPromptString = GetAdditionalPromptString();
                // A null addendum means no second confirmation is needed.
                if (additionalPromptString == null)
                {
                    SendUpdateToService(updates);
                }
                else
                {
                    new DialogOverlayVM(additionalPromptString, Info,
                            (bool x) => {OnUserSecondConfirmResponse(x, updates); }, GUIStrings.Confirm, GUIStrings.Cancel, 0, overlayWidth: 28)
                        .Launch();
                }
            }
            else
                base.OnFinished();
        }
        protected void OnUserSecondConfirmResponse(bool accepted, List<IMassEditItem> updates)
        {
            Log.Write(string.Format("User response: {0}", accepted));

            if (accepted)
            {
                SendUpdateToService(updates);
            }
            else
                base.OnFinished();
        }

        /// <summary>
        /// Null means no limit. When set, SendMassUpdatesToService throws for any single call
        /// carrying more items than this.
        /// </summary>
        protected virtual int? MaxMassItems { get { return null; } }
        /// <summary>Determine if updates should be broken up into batches (to keep under the max item/SP limit)</summary>
        protected virtual bool SupportBatching(List<IMassEditItem> updates)
        {
            return true;
        }

        /// <summary>Sends a group of mass edits to service in background with progress bar.</summary>
        protected void SendUpdateToService(List<IMassEditItem> massUpdates)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.PickList, this.Info,
            delegate ()
            {
                // Unsupported items are filtered out and never sent. A false return from
                // SendUpdateGroupToService is the success path here.
                if (!SendUpdateGroupToService(massUpdates.Where(m => !m.IsUnsupportedRequest)))
                {
                    //Success
                    string successString = GUIStrings.Complete + ": " + GUIStrings.Success;
                    UpdateProgress(successString);
                    // base.CancelCommandExecute is passed as the message's callback; any warning
                    // addendum is appended after a blank line.
                    new GuiShared.ViewModels.MessageOverlayVM(string.IsNullOrEmpty(WarningStringAddendum) ? successString : successString + "\n\n" + WarningStringAddendum, this.Info, base.CancelCommandExecute).Launch();
                }
                else
                {
                    // On failure the subclass explains it, and the warning addendum is added to
                    // the progress log.
                    ReportFailureExplanation();
                    if (!string.IsNullOrEmpty(WarningStringAddendum))
                        UpdateProgress(WarningStringAddendum);
                }
            });
        }
        protected abstract bool SendUpdateGroupToService(IEnumerable<IMassEditItem> massUpdates);
        protected abstract void ReportFailureExplanation();
        protected virtual string WarningStringAddendum { get { return null; } }

        /// <summary>Send a service call with the updates. Batch updates to service call if necessary.</summary>
        /// <param name="massUpdates">The mass updates of items to send</param>
        /// <param name="sendUpdate">The action to call. Generally, this is a Service call with most of the parameters setup; just (re)fill the first parameter and call this method.</param>
        protected List<(int affected, int deviceCount, ConditionInfo info)> SendMassUpdatesToService(List<IMassEditItem> massUpdates, Action<List<IMassEditItem>> sendUpdate, string updatePrepend=null)
        {
            // Converts every exception into a ToolControlException-based failure so the callers'
            // single catch records it.
            void SendUpdates(List<IMassEditItem> updates)
            {
                try
                {
                    // Checked per call, so with batching each group of at most 250 is compared to
                    // the limit, not the whole list.
                    if (MaxMassItems != null && updates.Count > MaxMassItems)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.Unknown, ConditionLocations.Undefined) { Details = $"{GUIStrings.ExceededMassEditItems} {MaxMassItems}" });
                    }

                    sendUpdate(updates);
                }
                catch (ToolControlValidationException ex)
                {
                    // Validation messages are appended to the condition details, one per line, and
                    // the same exception is rethrown.
                    ex.Condition.Details += string.Join(Environment.NewLine, ex.ValidationErrors.Select(r => r.ToDisplayString()));
                    throw;
                }
                catch (ToolControlException ex)
                {
                    // Rethrown unchanged; this catch keeps these exceptions out of the general
                    // wrapper below.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other exception becomes a DatabaseException condition, with the original
                    // kept as the inner exception.
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.DatabaseException, ConditionLocations.Undefined, ex.Message), ex);
                }
            }

            List<(int processed, int total, ConditionInfo failureInfo)> failures = new List<(int processed, int total, ConditionInfo failureInfo)>();

            // Batching starts above 250 items; exactly 250 go in one call.
            if (SupportBatching(massUpdates) && massUpdates.Count > 250)
            {
                // Example: 600 items give i = 0, 1, 2 with groups of 250, 250 and 100.
                for (int i = 0; (i * 250) < massUpdates.Count; i++)
                {
                    List<IMassEditItem> updatesGroup = massUpdates.Skip(i * 250).Take(250).ToList();

                    try
                    {
                        SendUpdates(updatesGroup);
                        RefreshProgressBar($"{updatePrepend} : {GUIStrings.Items} -({(i + 1) * 250})/({massUpdates.Count})", false);
                    }
                    catch (ToolControlException ex)
                    {
                        // Counts from the start of the failed batch to the end of the list. With
                        // 600 items, a failure at i = 1 records 350, and the loop then continues
                        // with the next batch.
                        var itemsFailed = massUpdates.Count - (i * 250);
                        ex.Condition.Details += $" : {GUIStrings.Items} {GUIStrings.Failed} ({itemsFailed})/({massUpdates.Count})";
                        failures.Add((itemsFailed, massUpdates.Count, ex.Condition));
                    }
                }
            }
            else
            {
                try
                {
                    SendUpdates(massUpdates);
                }
                catch (ToolControlException ex)
                {
                    // Without batching, one failure marks every item as failed.
                    failures.Add((massUpdates.Count, massUpdates.Count, ex.Condition));
                }
            }

            // An empty list means every call succeeded.
            return failures;
        }
    }
}
