/*
 * Immutable result of a tool crib commit: the condition, the updates sent, the updater's log info
 * and a signature string.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ToolCrib
{
    public class CommitProcessResults
    {
        /// <summary>
        /// ToolCribTransactionCommitProcess passes null lists and log info on cancel, failure or a
        /// refused pre-check, and null for the signature in every result.
        /// </summary>
        public CommitProcessResults(ConditionInfo result, List<WcfToolChangeUpdate> updateList, LogInfo updaterLogInfo, string signatureString)
        {
            Result = result;
            UpdateList = updateList;
            UpdaterLogInfo = updaterLogInfo;
            SignatureString = signatureString;
        }

        public ConditionInfo Result { get; }

        public List<WcfToolChangeUpdate> UpdateList { get; }

        public LogInfo UpdaterLogInfo { get; }

        public string SignatureString { get; }
    }
}
