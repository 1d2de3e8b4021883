/*
 * Compares one set of RFID tag reads with the stored per-tool state to decide which tools were
 * taken and which came back. ProcessTools reduces the reads to distinct tags in ascending order
 * and walks them alongside the previous state list in a single merge pass. A stored, not-issued
 * tool whose tag was not read becomes an issue. A read tag whose tool was issued becomes a return.
 * A read tag with no stored entry is unknown. ToolProcessorResults holds the three lists, turns
 * issues and returns into WCF change updates, and formats the lists for logging.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.BaseClasses;
using ToolControlDevice.Hardware.RfidReaders;

namespace ToolControlDevice.Hardware.Locker
{
    public static class ToolProcessor
    {
        public class ToolProcessorResults
        {
            public List<ToolTagStateData> ToolsToIssue;
            public List<ToolTagStateData> ToolsToReturn;
            public List<string> UnknownTags;

            public ToolProcessorResults()
            {
                ToolsToIssue = new List<ToolTagStateData>();
                ToolsToReturn = new List<ToolTagStateData>();
                UnknownTags = new List<string>();
            }

            /// <summary>
            /// Issue updates are built purely from the event info, each for quantity 1. Return
            /// updates need the existing issued-tool record, fetched by tool ID from the database.
            /// Issues come first in the returned list, then returns.
            /// </summary>
            public List<ToolControlSystem.Wcf.WcfToolChangeUpdate> GetUpdateList(ToolControlSystem.EventLogInfo info,
                System.Data.Common.DbConnectionStringBuilder dbConnectionString)
            {
                // Read once so that every tool issued in this batch carries the same IssuedTime.
                System.DateTime now = System.DateTime.UtcNow;

                List<ToolControlSystem.Wcf.WcfToolChangeUpdate> updateList =
                    new List<ToolControlSystem.Wcf.WcfToolChangeUpdate>();

                foreach (ToolTagStateData tsd in ToolsToIssue)
                {
                    updateList.Add(
                        new ToolControlSystem.Wcf.WcfToolChangeUpdate(tsd.ID, null,
                            new ToolControlSystem.Wcf.WcfIssuedToolUpdate(
                                new ToolControlSystem.Wcf.WcfIssuedTool()
                                {
                                    ToolId = tsd.ID,
                                    LoggingToolId = tsd.ID,
                                    EmployeeId = info.CurrentEmployeeId ?? -1,
                                    LocationId = info.WorkLocation?.Id,
                                    WorkOrder = info.WorkOrder,
                                    GenericId = info.LocationGeneric?.Id,
                                    IssuedTime = now,
                                    IssueBehavior = ToolControlSystem.Enums.IssueBehavior.Direct,
                                    Quantity = 1m
                                },
                                info.CurrentEmployeeId ?? -1,
                                1m,
                                0m,
                                false),
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null));
                }

                // The connection is opened even when ToolsToReturn is empty and is disposed when
                // the loop ends.
                using (System.Data.Common.DbConnection dbConnection =
                  ToolControl.Database.DalFactory.GetDbConnection(dbConnectionString))
                {
                    dbConnection.Open();
                    ToolControl.Database.Update.IssuedToolDb issuedToolDb =
                        new ToolControl.Database.Update.IssuedToolDb(dbConnection);

                    foreach (ToolTagStateData tsd in ToolsToReturn)
                    {
                        // The stored record is passed into the update as fetched. The two quantity
                        // arguments are in the opposite order to the issue case: 0m, 1m rather
                        // than 1m, 0m.
                        ToolControlSystem.Wcf.WcfIssuedTool it = issuedToolDb.GetById(tsd.ID);
                        updateList.Add(
                            new ToolControlSystem.Wcf.WcfToolChangeUpdate(tsd.ID, null,
                                new ToolControlSystem.Wcf.WcfIssuedToolUpdate(it,
                                    info.CurrentEmployeeId ?? -1,
                                    0m,
                                    1m,
                                    false),
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null));
                    }
                }

                return updateList;
            }

            public string LogInfo()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                sb.AppendLine("ToolsToIssue");
                foreach (ToolTagStateData tsd in ToolsToIssue)
                {
                    sb.AppendLine(tsd.LogInfo());
                }

                sb.AppendLine();
                sb.AppendLine("ToolsToReturn");
                foreach (ToolTagStateData tsd in ToolsToReturn)
                {
                    sb.AppendLine(tsd.LogInfo());
                }

                sb.AppendLine();
                sb.AppendLine("UnknownTags");
                foreach (string tag in UnknownTags)
                {
                    sb.AppendLine(tag);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// previousStateListSortedByTag must already be ascending by Tag in the ordering
        /// string.Compare uses. The merge only moves forward, so an unsorted list would miss
        /// matches and misclassify tools. The reads are grouped by EpcTag, so a tag seen many times
        /// counts once.
        /// </summary>
        public static ToolProcessorResults ProcessTools(RfidReadSet readerResults,
            List<ToolTagStateData> previousStateListSortedByTag)
        {
            //sort by tag because the tags from the readers are or should be sorted
            List<string> tagsRead = (from heh in readerResults.ReadTagInfoList
                                     orderby heh.EpcTag
                                     group heh by heh.EpcTag into g
                                     select g.First().EpcTag).ToList();

            ToolProcessorResults results = new ToolProcessorResults();

            int counterA = 0; //tagsRead, array/list index is zero based
            int counterB = 0; //previousStateListSortedByTag, array/list index

            ToolTagStateData tsd = null;
            string tag = null;
            // Example: stored A(issued), C(not issued), D(not issued) and reads A, B, D. A matches
            // and is issued, so it is a return. C against B compares greater, so B is unknown. C
            // against D compares less, so C is an issue. D matches and is not issued, so nothing
            // is added.
            while (counterB < previousStateListSortedByTag.Count &&
                   counterA < tagsRead.Count)
            {
                tsd = previousStateListSortedByTag[counterB];
                tag = tagsRead[counterA];

                // A negative result means the stored tag sorts before the current read tag, so it
                // cannot appear later among the ascending reads and is treated as absent.
                int compareResult = string.Compare(tsd.Tag, tag);

                if (compareResult == 0)//tsd id found
                {
                    if (tsd.Issued)//was issued but it is now there
                    {
                        results.ToolsToReturn.Add(tsd);
                    }

                    counterB++;//move ahead past the matched tag
                    counterA++;//move ahead past the matched tag
                }
                else if (compareResult < 0)//ToolTag.Tag<tag, tsd tag not in read set
                {
                    if (!tsd.Issued)//was not issued but is now missing
                    {
                        results.ToolsToIssue.Add(tsd);
                    }

                    counterB++;//move ahead past the tsd
                }
                else//tag is not in the previousState table
                {
                    results.UnknownTags.Add(tag);
                    counterA++;
                }
            }

            // The reads ran out first, so none of the remaining stored tools were seen. With no
            // reads at all, every not-issued tool becomes an issue.
            while (counterB < previousStateListSortedByTag.Count)
            {
                tsd = previousStateListSortedByTag[counterB++];
                if (!tsd.Issued)//was not issued but is now missing
                {
                    results.ToolsToIssue.Add(tsd);
                }
            }

            // The stored list ran out first, so any remaining reads have no stored entry.
            while (counterA < tagsRead.Count)//extra unknown tags
            {
                results.UnknownTags.Add(tagsRead[counterA++]);
            }

            return results;
        }
    }
}
