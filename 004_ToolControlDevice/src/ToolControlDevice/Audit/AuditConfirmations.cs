/*
 * Asks the operator, through a dialog overlay, to confirm the audit of one drawer, and hands the
 * resulting event logs to a callback. Start launches the dialog. The answer arrives in OnAnswer,
 * which builds the logs with the overridable GetEventLogs and calls the callback. Close cancels a
 * prompt that has not been answered. Whichever of OnAnswer or Close comes first takes the callback
 * out under a lock, so logs reach it at most once. AuditToolConfirm narrows the prompt to the
 * drawer's tools and logs one entry per tool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.ViewModels;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Audit
{
    //  The open drawer confirmed for an audit type: yes or no, one event log
    public class AuditDrawerConfirm : IAuditConfirmation
    {
        protected readonly IDeviceInfo mInfo;
        protected readonly int mDrawerNumber;
        protected readonly WcfAuditType mAuditType;
        private readonly object mLock = new object();
        private Action<List<WcfEventLog>> mCallback;
        private DialogOverlayVM mDialog;

        public bool CanAssumeConfirm { get; }

        public AuditDrawerConfirm(IDeviceInfo info, Action<List<WcfEventLog>> callback, int drawerNumber, WcfAuditType auditType, bool canAssumeConfirm)
        {
            mInfo = info;
            mCallback = callback;
            mDrawerNumber = drawerNumber;
            mAuditType = auditType;
            CanAssumeConfirm = canAssumeConfirm;
        }

        public void Start()
        {
            // The dialog text is the audit type's name and the drawer number, then Prompt on a new
            // line; the base Prompt is empty.
            mDialog = new DialogOverlayVM($"{mAuditType.Name}: {GUIStrings.Drawer} {mDrawerNumber}\n{Prompt}", mInfo, OnAnswer);
            mDialog.Launch();
        }

        protected virtual string Prompt => string.Empty;

        protected virtual List<WcfEventLog> GetEventLogs(bool wasConfirmed)
        {
            return new List<WcfEventLog> { AuditLogBuilder.DrawerAudited(wasConfirmed, mInfo.EventInfo, mDrawerNumber, mAuditType) };
        }

        private void OnAnswer(bool wasConfirmed)
        {
            Action<List<WcfEventLog>> callback;
            lock (mLock)
            {
                // The callback is swapped out under the lock, so a second answer, or an answer
                // after Close, finds null and sends nothing.
                callback = mCallback;
                mCallback = null;
            }
            callback?.Invoke(GetEventLogs(wasConfirmed));
        }

        public bool Close()
        {
            lock (mLock)
            {
                // The prompt was already answered or closed, so there is nothing to cancel.
                if (mCallback == null)
                {
                    return false;
                }
                mCallback = null;
            }
            mDialog?.HardCancel();
            // An unanswered prompt is reported as closed unanswered only when the audit can't
            // assume confirmation.
            return !CanAssumeConfirm;
        }
    }

    //  The tools of the open drawer confirmed for an audit type: one event log per tool
    public class AuditToolConfirm : AuditDrawerConfirm
    {
        private readonly List<ToolDisplay> mTools;

        public AuditToolConfirm(IDeviceInfo info, Action<List<WcfEventLog>> callback, int drawerNumber, WcfAuditType auditType, IEnumerable<ToolDisplay> tools)
            : base(info, callback, drawerNumber, auditType, false)
        {
            // Only tools in this prompt's drawer are kept; if there are none, the prompt shows no
            // names and the callback gets an empty list.
            mTools = tools.Where(t => t.Drawer == drawerNumber).ToList();
        }

        protected override string Prompt => string.Join("\n", mTools.Select(t => t.DisplayName));

        protected override List<WcfEventLog> GetEventLogs(bool wasConfirmed)
        {
            return mTools.Select(t => AuditLogBuilder.ToolAudited(wasConfirmed, mInfo.EventInfo, mDrawerNumber, t.Id, mAuditType)).ToList();
        }
    }
}
