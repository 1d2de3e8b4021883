/*
 * Rebuilds the EventLogActions table from scratch. All rows are deleted, then one row is
 * bulk-inserted for each LogActions value. Each row holds the value's integer as ActionID plus one
 * text column for each Languages value. Each text comes from the LogActions type converter under
 * that language's culture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using ToolControlSystem.Enums;

namespace ToolControl.Database.TableFillers
{
    public static class EventLogActionsTableFiller
    {
        public static void FillInEventLogActions(DbConnection dbConnection)
        {
            // Deleting first means rerunning the filler replaces the rows rather than adding a
            // second copy of each action.
            using (var cmd = DalFactory.GetDbCommand("DELETE FROM EventLogActions", dbConnection))
            {
                cmd.ExecuteNonQuery();
            }

            var converter = TypeDescriptor.GetConverter(typeof (LogActions));
            var languages = Enum.GetValues(typeof (Languages)).Cast<Languages>().Select(lang => lang.ToCultureString()).ToList();
            using (var dt = new DataTable())
            {
                var cultures = new List<CultureInfo>();
                dt.Columns.Add("ActionID", typeof (int));
                foreach (var language in languages)
                {
                    // Column names are the culture strings upper-cased, so a language whose
                    // culture string is "en-US" becomes column "EN-US".
                    dt.Columns.Add(language.ToUpperInvariant(), typeof(string));
                    cultures.Add(new CultureInfo(language));
                }

                // One slot is for ActionID plus one for each culture. Columns and cultures are
                // added in the same loop, so index i+1 of each row matches the culture at index i.
                var numCols = cultures.Count + 1;
                
                foreach (var logAction in Enum.GetValues(typeof (LogActions)).Cast<LogActions>())
                {
                    var objects = new object[numCols];
                    objects[0] = ((int)logAction);

                    for (var i = 0; i < cultures.Count; i++)
                    {
                        var culture = cultures[i];
                        // Passing the culture makes the converter produce that language's text for
                        // the action.
                        var value = converter.ConvertToString(null, culture, logAction);
                        objects[i + 1] = value;
                    }
                    dt.Rows.Add(objects);
                }

                DalFactory.BulkInsert(dbConnection, "EventLogActions", dt);
            }
        }
    }
}
