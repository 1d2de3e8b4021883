/*
 * Stores file transfer requests, first expanding an all-logs request into one request per log file
 * in the requested time range; any other type is stored as sent. ManageUpdate fills
 * ProcessedUpdates with the requests it added, and the property stays null until it runs. No
 * change-log entries are produced.
 */
using System.Collections.Generic;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;

namespace ToolControl.Database.UpdateManagers
{
    public class FileTransferRequestUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.FileTransferRequestUpdater;

        private readonly WcfFileTransferRequest mUpdate;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        public List<WcfFileTransferRequest> ProcessedUpdates { get; private set; }

        /// <summary>
        /// For AllLogs, each log file found between StartTime and EndTime becomes its own request
        /// carrying the original times and serial number.
        /// </summary>
        public static List<WcfFileTransferRequest> ExpandFileTransferRequest(WcfFileTransferRequest request)
        {
            var retVal = new List<WcfFileTransferRequest>();
            if (request.Type == FileTypes.AllLogs)
            {
                var logFiles = Common.Log.GetRangeOfLogs(request.StartTime, request.EndTime);
                if (logFiles.Count == 0)
                {
                    // An empty range is an error rather than an empty result, so nothing is stored
                    // for it.
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.NoLogsFound, ConditionLocations.FileTransferRequestUpdaterExpandFileTransferRequest));
                }
                for (var i = 0; i < logFiles.Count; i++)
                {
                    retVal.Add(new WcfFileTransferRequest
                    {
                        Type = FileTypes.AllLogs,
                        FileName = logFiles[i].Name,
                        TypeIndex = logFiles.Count - i - 1,
                        StartTime = request.StartTime,
                        EndTime = request.EndTime,
                        SerialNumber = request.SerialNumber
                    });
                }
            }
            else
            {
                retVal.Add(request);
            }
            return retVal;
        }

        public FileTransferRequestUpdater(WcfFileTransferRequest update)
        {
            mUpdate = update;
        }

        public string GetUpdateType()
        {
            return nameof(FileTransferRequestUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            // Returns no errors itself, so any rejection has to come from the request's own
            // Validate call.
            mUpdate.Validate();
            return new List<ValidationError>(0);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // Expansion happens here, so a request with no matching logs throws before anything is
            // added.
            ProcessedUpdates = ExpandFileTransferRequest(mUpdate);
            var fileTransferDb = new FileTransferRequestDb(logInfo.DbConnection);
            ProcessedUpdates.ForEach(pu => fileTransferDb.Add(pu));
        }
    }
}
