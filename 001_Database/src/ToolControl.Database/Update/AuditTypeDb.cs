/*
 * Writes audit types to AuditTypes, each with its custom text, and writes the links from audit
 * types to maintenance types and to status types. Add inserts the text first through CustomTextDb
 * so its ID can fill CustomTextID, then inserts the row through InsertWithId and stores the
 * returned ID on the object. Update rewrites the plain columns and the text, but never changes
 * which text row is linked.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the AuditTypes table with the audit type's text
    /// </summary>
    public class AuditTypeDb : IDbUpdaterBulk<WcfAuditType>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public AuditTypeDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfAuditType auditType)
        {
            // The text must exist before the audit type row, because CustomTextID is taken from
            // its Id, so CustomText must be set here.
            new CustomTextDb(mDbConnection, mUseDbIdentity).Add(auditType.CustomText);
            var values = Values(auditType);
            values.Add(("CustomTextID", P("@customTextId", SqlDbType.Int, auditType.CustomText.Id)));
            // mUseDbIdentity and the object's own Id are passed to InsertWithId, and its result
            // becomes the audit type's Id.
            auditType.Id = InsertWithId(mDbConnection, mUseDbIdentity, "AuditTypes", values, auditType.Id);
        }

        public void Update(WcfAuditType auditType)
        {
            // Values holds no CustomTextID, so the link to the text row stays as it is.
            DbAccess.Update(mDbConnection, "AuditTypes", Values(auditType), "ID = @id", P("@id", SqlDbType.Int, auditType.Id));
            // A null CustomText leaves the stored text untouched.
            if (auditType.CustomText != null)
            {
                new CustomTextDb(mDbConnection, mUseDbIdentity).UpdateForRow("AuditTypes", "CustomTextID", auditType.Id, auditType.CustomText);
            }
        }

        public void Add(List<WcfAuditType> items)
        {
            // Each item is added in list order, each with its own text insert.
            items.ForEach(Add);
        }

        /// <summary>
        /// Add and Update share this list, so both write the same columns; enums are stored as
        /// their int values.
        /// </summary>
        private static List<(string, DbParameter)> Values(WcfAuditType auditType)
        {
            return new List<(string, DbParameter)>
            {
                ("Name", P("@name", SqlDbType.NVarChar, auditType.Name)),
                ("ConfirmationType", P("@confirmationType", SqlDbType.Int, (int)auditType.ConfirmationType)),
                ("ToolType", P("@toolType", SqlDbType.Int, (int)auditType.ToolType)),
                ("DualUser", P("@dualUser", SqlDbType.Bit, auditType.DualUser)),
                ("AssumeConfirm", P("@assumeConfirm", SqlDbType.Bit, auditType.AssumeConfirm)),
            };
        }
    }

    /// <summary>
    /// Writes the AuditTypes_MaintenanceTypes table: Id1 the audit type, Id2 a maintenance type it applies to
    /// </summary>
    public class AuditTypesMaintenanceTypesDb : IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public AuditTypesMaintenanceTypesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfIdRelation> items)
        {
            // Each relation becomes a row of two ints: Id1 as AuditTypeID and Id2 as
            // MaintenanceTypeID.
            RelationTable.Insert(mDbConnection, "AuditTypes_MaintenanceTypes", new[] { "AuditTypeID", "MaintenanceTypeID" }, items.Select(r => new[] { r.Id1, r.Id2 }));
        }
    }

    /// <summary>
    /// Writes the AuditTypes_StatusTypes table: Id1 the audit type, Id2 a status type it applies to
    /// </summary>
    public class AuditTypesStatusTypesDb : IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public AuditTypesStatusTypesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfIdRelation> items)
        {
            // Each relation becomes a row of two ints: Id1 as AuditTypeID and Id2 as StatusTypeID.
            RelationTable.Insert(mDbConnection, "AuditTypes_StatusTypes", new[] { "AuditTypeID", "StatusTypeID" }, items.Select(r => new[] { r.Id1, r.Id2 }));
        }
    }
}
