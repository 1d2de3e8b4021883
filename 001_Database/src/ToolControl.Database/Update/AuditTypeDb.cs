using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the AuditTypes table with the type's text
    /// </summary>
    public class AuditTypeDb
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
            new CustomTextDb(mDbConnection, mUseDbIdentity).Add(auditType.CustomText);
            var values = Values(auditType);
            values.Add(("CustomTextID", P("@customTextId", SqlDbType.Int, auditType.CustomText.Id)));
            auditType.Id = InsertWithId(mDbConnection, mUseDbIdentity, "AuditTypes", values, auditType.Id);
        }

        public void Update(WcfAuditType auditType)
        {
            DbAccess.Update(mDbConnection, "AuditTypes", Values(auditType), "ID = @id", P("@id", SqlDbType.Int, auditType.Id));
            if (auditType.CustomText != null)
            {
                new CustomTextDb(mDbConnection, mUseDbIdentity).UpdateForRow("AuditTypes", "CustomTextID", auditType.Id, auditType.CustomText);
            }
        }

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
}
