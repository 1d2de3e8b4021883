/*
 * Manages location generics, templates and the junction rows that say which generics a template
 * offers, with a work-order flag per pair. LocationGenericDb and LocationTemplateDb read and write
 * their own tables, and both keep names unique through UniqueName.Release, which renames any other
 * row holding the wanted name. Replace brings the junction rows of one template or one generic to
 * a wanted set by deleting pairs no longer wanted and inserting new ones. When a LogInfo was
 * given, it also returns one event log per pair removed or added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the LocationGenerics table: the kinds of work location a template offers
    /// </summary>
    public class LocationGenericDb : IDbUpdaterBulk<WcfLocationGeneric>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Passed to InsertWithId on Add to choose how the new row's id is given.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public LocationGenericDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// The generics read by id once and kept; no id, no generic
        /// </summary>
        public DbCache<WcfLocationGeneric, int?> GetCache()
        {
            // The lambda maps a null id to null without a query; otherwise it reads the generic by
            // id.
            return new DbCache<WcfLocationGeneric, int?>(id => id.HasValue ? GetById(id.Value) : null);
        }

        public WcfLocationGeneric GetById(int id)
        {
            // Types is stored as an int and cast back to the enum; FirstOrDefault gives null for
            // an unknown id.
            return Read(mDbConnection, "SELECT ID, Name, Types FROM LocationGenerics WHERE ID = @id",
                dr => new WcfLocationGeneric(Convert.ToInt32(dr[0]), dr[1] as string, (LocationGenericTypes)Convert.ToInt32(dr[2])),
                P("@id", SqlDbType.Int, id)).FirstOrDefault();
        }

        /// <summary>
        /// The active generics offered for the given use (templates, kit tools), by name
        /// </summary>
        public List<WcfLocationGeneric> GetActiveOfType(LocationGenericTypes type)
        {
            // Types is a bit set: a generic is returned when it shares at least one bit with type.
            return Read(mDbConnection, "SELECT ID, Name, Types FROM LocationGenerics WHERE (Types & @type) <> 0 ORDER BY Name",
                dr => new WcfLocationGeneric(Convert.ToInt32(dr[0]), dr[1] as string, (LocationGenericTypes)Convert.ToInt32(dr[2])),
                P("@type", SqlDbType.Int, (int)type));
        }

        /// <summary>
        /// The id of the generic of that name, -1 when none
        /// </summary>
        public int GetIdByName(string name)
        {
            return NullableInt(Scalar(mDbConnection, "SELECT ID FROM LocationGenerics WHERE Name = @name", P("@name", SqlDbType.NVarChar, name))) ?? -1;
        }

        /// <summary>
        /// Every active generic, selected when the template holds it
        /// </summary>
        public List<GenericForTemplateDisplay> GetDisplaySelectableListForTemplateId(int templateId)
        {
            // The LEFT JOIN keeps every generic. A matched junction row marks the generic selected
            // and supplies its work-order flag; an unmatched one yields false for both. Generics
            // whose Types equals exactly Deactivated are left out.
            return Read(mDbConnection, @"SELECT g.ID, g.Name, ltg.LocationTemplatesId, ltg.WorkOrderEnabled FROM LocationGenerics g
                LEFT JOIN LocationTemplates_Generics ltg ON ltg.LocationGenericsId = g.ID AND ltg.LocationTemplatesId = @templateId
                WHERE g.Types <> @deactivated ORDER BY g.Name",
                dr => new GenericForTemplateDisplay(Convert.ToInt32(dr[0]), Convert.ToString(dr[1]), templateId, dr[2] != DBNull.Value,
                    dr[3] != DBNull.Value && Convert.ToBoolean(dr[3])),
                P("@templateId", SqlDbType.Int, templateId), P("@deactivated", SqlDbType.Int, (int)LocationGenericTypes.Deactivated));
        }

        /// <summary>
        /// The generics the template holds; changedCallback runs when one's work-order option is changed
        /// </summary>
        public List<GenericForTemplateDisplay> GetDisplayListForTemplateId(int templateId, Action changedCallback)
        {
            // The INNER JOIN keeps only generics the template holds, so each one is built as
            // selected.
            return Read(mDbConnection, @"SELECT g.ID, g.Name, ltg.WorkOrderEnabled FROM LocationTemplates_Generics ltg
                INNER JOIN LocationGenerics g ON g.ID = ltg.LocationGenericsId WHERE ltg.LocationTemplatesId = @templateId ORDER BY g.Name",
                dr => new GenericForTemplateDisplay(Convert.ToInt32(dr[0]), Convert.ToString(dr[1]), templateId, true, Convert.ToBoolean(dr[2]), changedCallback),
                P("@templateId", SqlDbType.Int, templateId));
        }

        public void Add(WcfLocationGeneric generic)
        {
            var values = new List<(string, DbParameter)>
            {
                ("Name", P("@name", SqlDbType.NVarChar, generic.Name)),
                ("Types", P("@types", SqlDbType.Int, (int)generic.Types)),
            };
            // The id InsertWithId returns replaces generic.Id.
            generic.Id = InsertWithId(mDbConnection, mUseDbIdentity, "LocationGenerics", values, generic.Id);
        }

        public void Add(List<WcfLocationGeneric> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfLocationGeneric generic)
        {
            // Types is written as the enum's int value.
            NonQuery(mDbConnection, "UPDATE LocationGenerics SET Name = @name, Types = @types WHERE ID = @id",
                P("@name", SqlDbType.NVarChar, generic.Name), P("@types", SqlDbType.Int, (int)generic.Types), P("@id", SqlDbType.Int, generic.Id));
        }

        /// <summary>
        /// Moves the name off any other generic (on a device, the service has already renamed or replaced it)
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            UniqueName.Release(mDbConnection, "LocationGenerics", id, name);
        }
    }

    /// <summary>
    /// Writes the LocationTemplates table and the generics each template offers (LocationTemplates_Generics).
    /// Made with a LogInfo (the service), it returns the event logs of the generics added and removed
    /// </summary>
    public class LocationTemplateDb : IDbUpdaterBulk<WcfTemplateUpdate>, IDbUpdaterBulk<WcfTemplateGenericJunction>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;
        /// <summary>
        /// Null when the object is built with the first constructor; Replace then still writes
        /// junction rows but returns an empty log list.
        /// </summary>
        private readonly LogInfo mLogInfo;

        public LocationTemplateDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public LocationTemplateDb(LogInfo logInfo)
            : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        public WcfTemplateUpdate GetById(int id)
        {
            var template = Read(mDbConnection, "SELECT ID, Name FROM LocationTemplates WHERE ID = @id",
                dr => new WcfTemplateUpdate { Id = Convert.ToInt32(dr[0]), Name = dr[1] as string }, P("@id", SqlDbType.Int, id)).FirstOrDefault();
            if (template != null)
            {
                // Only GetById fills Generics; the other readers leave it unset.
                template.Generics = GetJunctions("LocationTemplatesId", id).ToArray();
            }
            return template;
        }

        /// <summary>
        /// The template's id and name, without the generics it offers; null when there is none
        /// </summary>
        public WcfTemplateUpdate GetTemplateNameDisplay(int id)
        {
            return Read(mDbConnection, "SELECT ID, Name FROM LocationTemplates WHERE ID = @id",
                dr => new WcfTemplateUpdate { Id = Convert.ToInt32(dr[0]), Name = dr[1] as string }, P("@id", SqlDbType.Int, id)).FirstOrDefault();
        }

        /// <summary>
        /// Every template, without the generics it offers
        /// </summary>
        public List<WcfTemplateUpdate> GetListOfAllTemplatesOnly()
        {
            return Read(mDbConnection, "SELECT ID, Name FROM LocationTemplates ORDER BY Name",
                dr => new WcfTemplateUpdate { Id = Convert.ToInt32(dr[0]), Name = dr[1] as string });
        }

        public void Add(WcfTemplateUpdate template)
        {
            var values = new List<(string, DbParameter)> { ("Name", P("@name", SqlDbType.NVarChar, template.Name)) };
            // The id InsertWithId returns replaces template.Id.
            template.Id = InsertWithId(mDbConnection, mUseDbIdentity, "LocationTemplates", values, template.Id);
        }

        public void Add(List<WcfTemplateUpdate> items)
        {
            items.ForEach(Add);
        }

        public void Add(List<WcfTemplateGenericJunction> items)
        {
            foreach (var row in items)
            {
                // Inserts each pair as given, with no check against existing rows and no event
                // log.
                NonQuery(mDbConnection, "INSERT INTO LocationTemplates_Generics (LocationTemplatesId, LocationGenericsId, WorkOrderEnabled) VALUES (@templateId, @genericId, @workOrder)",
                    P("@templateId", SqlDbType.Int, row.TemplateId), P("@genericId", SqlDbType.Int, row.GenericId), P("@workOrder", SqlDbType.Bit, row.WorkOrderEnabled));
            }
        }

        public void Update(WcfTemplateUpdate template)
        {
            NonQuery(mDbConnection, "UPDATE LocationTemplates SET Name = @name WHERE ID = @id",
                P("@name", SqlDbType.NVarChar, template.Name), P("@id", SqlDbType.Int, template.Id));
        }

        public void Delete(WcfTemplateUpdate template)
        {
            // Junction rows go first, so none is left naming a template that no longer exists.
            NonQuery(mDbConnection, "DELETE FROM LocationTemplates_Generics WHERE LocationTemplatesId = @id", P("@id", SqlDbType.Int, template.Id));
            NonQuery(mDbConnection, "DELETE FROM LocationTemplates WHERE ID = @id", P("@id", SqlDbType.Int, template.Id));
        }

        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            UniqueName.Release(mDbConnection, "LocationTemplates", id, name);
        }

        /// <summary>
        /// Makes the generics of a template the ones given
        /// </summary>
        public List<WcfEventLog> UpdateLocationGenericsForTemplate(int templateId, WcfTemplateGenericJunction[] generics)
        {
            // Every wanted pair is rebuilt with templateId, so a TemplateId inside the array is
            // ignored: for template 3, an entry with TemplateId 9 and GenericId 5 becomes pair (3,
            // 5).
            return Replace("LocationTemplatesId", templateId, generics.Select(g => new WcfTemplateGenericJunction(templateId, g.GenericId, g.WorkOrderEnabled)));
        }

        /// <summary>
        /// Makes the templates offering a generic the ones given (none: the generic leaves every template)
        /// </summary>
        public List<WcfEventLog> UpdateLocationTemplatesForGeneric(int genericId, WcfTemplateGenericJunction[] templates)
        {
            // An empty array makes Replace delete every pair of the generic.
            return Replace("LocationGenericsId", genericId, templates.Select(t => new WcfTemplateGenericJunction(t.TemplateId, genericId, t.WorkOrderEnabled)));
        }

        private List<WcfEventLog> Replace(string ownerColumn, int ownerId, IEnumerable<WcfTemplateGenericJunction> wanted)
        {
            var logs = new List<WcfEventLog>();
            // Pairs are compared by WcfTemplateGenericJunction's own equality. Whether a pair
            // counts as unchanged, and whether a new work-order flag alone replaces a row, depends
            // on that type.
            var existing = GetJunctions(ownerColumn, ownerId);
            var rows = wanted.ToList();
            // Deletes run before inserts, so a replaced pair is gone before it is inserted again.
            // For example, existing (3,5),(3,6) and wanted (3,6),(3,7) delete (3,5) and insert
            // (3,7).
            foreach (var row in existing.Except(rows))
            {
                NonQuery(mDbConnection, "DELETE FROM LocationTemplates_Generics WHERE LocationTemplatesId = @templateId AND LocationGenericsId = @genericId",
                    P("@templateId", SqlDbType.Int, row.TemplateId), P("@genericId", SqlDbType.Int, row.GenericId));
                if (mLogInfo != null)
                {
                    // Every log of one call uses the LogInfo's single time and employee.
                    logs.Add(LocationTemplateLogBuilder.GenericRemoved(mLogInfo.LogTime, mLogInfo.EmployeeId, row.TemplateId, row.GenericId));
                }
            }
            foreach (var row in rows.Except(existing))
            {
                NonQuery(mDbConnection, "INSERT INTO LocationTemplates_Generics (LocationTemplatesId, LocationGenericsId, WorkOrderEnabled) VALUES (@templateId, @genericId, @workOrder)",
                    P("@templateId", SqlDbType.Int, row.TemplateId), P("@genericId", SqlDbType.Int, row.GenericId), P("@workOrder", SqlDbType.Bit, row.WorkOrderEnabled));
                if (mLogInfo != null)
                {
                    logs.Add(LocationTemplateLogBuilder.GenericAdded(mLogInfo.LogTime, mLogInfo.EmployeeId, row.TemplateId, row.GenericId, row.WorkOrderEnabled));
                }
            }
            return logs;
        }

        private List<WcfTemplateGenericJunction> GetJunctions(string ownerColumn, int ownerId)
        {
            // ownerColumn is placed in the SQL text; the callers here pass only
            // LocationTemplatesId or LocationGenericsId.
            return Read(mDbConnection, $"SELECT LocationTemplatesId, LocationGenericsId, WorkOrderEnabled FROM LocationTemplates_Generics WHERE {ownerColumn} = @id ORDER BY LocationTemplatesId, LocationGenericsId",
                dr => new WcfTemplateGenericJunction(Convert.ToInt32(dr[0]), Convert.ToInt32(dr[1]), Convert.ToBoolean(dr[2])), P("@id", SqlDbType.Int, ownerId));
        }
    }

    /// <summary>
    /// A name column that must stay unique: another row holding the name is renamed out of the way
    /// </summary>
    internal static class UniqueName
    {
        internal static void Release(DbConnection connection, string table, int id, string name)
        {
            // Every other row holding the name is renamed to Name, a tilde and its ID, built with
            // DalFactory.CONCAT. For example, when id 3 takes Bench, row 7 named Bench becomes
            // Bench~7, so the caller's row can then hold the name.
            NonQuery(connection, $"UPDATE {table} SET Name = {DalFactory.CONCAT(new List<string> { "Name", "'~'", "ID" })} WHERE Name = @name AND ID <> @id",
                P("@name", SqlDbType.NVarChar, name), P("@id", SqlDbType.Int, id));
        }
    }
}
