/*
 * Writes Certifications, Units and UserDefinedFields, whose rows each point to a custom text, and
 * MasterTools_Certifications, which links master tools to certifications. Each Add inserts the
 * text through CustomTextDb first, then inserts the row with InsertWithId and writes the returned
 * ID back to the object. Deletes go through CustomTextDb.DeleteWithRow, given the table, the
 * column that holds the text ID and the row's ID. Updates differ by class: a certification changes
 * only PinRequired, a unit changes AllowDecimals and its text, and a user-defined field changes
 * only its name text.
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
    /// Writes the Certifications table with the certification's name text
    /// </summary>
    public class CertificationDb : IDbUpdaterBulk<WcfCertification>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public CertificationDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfCertification certification)
        {
            // The text is inserted first so its Id can fill CustomTextID, so CustomText must be
            // set.
            new CustomTextDb(mDbConnection, mUseDbIdentity).Add(certification.CustomText);
            // The certification's own Id and mUseDbIdentity go to InsertWithId, and its result
            // replaces the Id.
            certification.Id = InsertWithId(mDbConnection, mUseDbIdentity, "Certifications", new List<(string, DbParameter)>
            {
                ("CustomTextID", P("@customTextId", SqlDbType.Int, certification.CustomText.Id)),
                ("PinRequired", P("@pinRequired", SqlDbType.Bit, certification.PinRequired)),
            }, certification.Id);
        }

        public void Add(List<WcfCertification> items)
        {
            // Each certification is added in list order, each with its own text insert.
            items.ForEach(Add);
        }

        public void Update(WcfCertification certification)
        {
            // Only PinRequired is written, so Update never changes the certification's text.
            NonQuery(mDbConnection, "UPDATE Certifications SET PinRequired = @pinRequired WHERE ID = @id",
                P("@pinRequired", SqlDbType.Bit, certification.PinRequired), P("@id", SqlDbType.Int, certification.Id));
        }

        public void Delete(WcfCertification certification)
        {
            // Only the table name, its text column and the certification's ID are passed on.
            new CustomTextDb(mDbConnection, mUseDbIdentity).DeleteWithRow("Certifications", "CustomTextID", certification.Id);
        }
    }

    /// <summary>
    /// Writes the MasterTools_Certifications table: the certifications a master tool asks of whoever takes it
    /// </summary>
    public class MasterTools_CertificationsDb : IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public MasterTools_CertificationsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfIdRelation> items)
        {
            // Each relation becomes a row: Id1 as MasterToolID and Id2 as CertificationID.
            RelationTable.Insert(mDbConnection, "MasterTools_Certifications", new[] { "MasterToolID", "CertificationID" }, items.Select(r => new[] { r.Id1, r.Id2 }));
        }

        public void UpdateCertificationsForMasterTool(int masterToolId, List<int> certificationIds)
        {
            // The master tool is the key and each certification becomes a one-column row;
            // masterToolId 5 with [2, 7] passes key 5 and the rows {2} and {7}.
            RelationTable.Replace(mDbConnection, "MasterTools_Certifications", "MasterToolID", masterToolId, new[] { "CertificationID" },
                certificationIds.Select(id => new[] { id }));
        }

        public void DeleteAllForCertificationId(int certificationId)
        {
            // Removes this certification's links from every master tool.
            NonQuery(mDbConnection, "DELETE FROM MasterTools_Certifications WHERE CertificationID = @id", P("@id", SqlDbType.Int, certificationId));
        }
    }

    /// <summary>
    /// Writes the Units table with the unit's name text
    /// </summary>
    public class UnitDb : IDbUpdaterBulk<WcfUnit>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public UnitDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfUnit unit)
        {
            // The text is inserted first so its Id can fill CustomTextID, and the unit's Id is
            // then taken from InsertWithId.
            new CustomTextDb(mDbConnection, mUseDbIdentity).Add(unit.CustomText);
            unit.Id = InsertWithId(mDbConnection, mUseDbIdentity, "Units", new List<(string, DbParameter)>
            {
                ("CustomTextID", P("@customTextId", SqlDbType.Int, unit.CustomText.Id)),
                ("AllowDecimals", P("@allowDecimals", SqlDbType.Bit, unit.AllowDecimals)),
            }, unit.Id);
        }

        public void Add(List<WcfUnit> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfUnit unit)
        {
            // AllowDecimals is written by ID first; the text is updated only when CustomText is
            // not null.
            NonQuery(mDbConnection, "UPDATE Units SET AllowDecimals = @allowDecimals WHERE ID = @id",
                P("@allowDecimals", SqlDbType.Bit, unit.AllowDecimals), P("@id", SqlDbType.Int, unit.Id));
            if (unit.CustomText != null)
            {
                new CustomTextDb(mDbConnection, mUseDbIdentity).UpdateForRow("Units", "CustomTextID", unit.Id, unit.CustomText);
            }
        }

        public void Delete(WcfUnit unit)
        {
            // Only the table name, its text column and the unit's ID are passed on.
            new CustomTextDb(mDbConnection, mUseDbIdentity).DeleteWithRow("Units", "CustomTextID", unit.Id);
        }
    }

    /// <summary>
    /// Writes the UserDefinedFields table with the field's name text (its column is added by UserDefinedFieldColumns)
    /// </summary>
    public class UserDefinedFieldDb : IDbUpdaterBulk<WcfUserDefinedField>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public UserDefinedFieldDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfUserDefinedField field)
        {
            // The name text is inserted first because NameTextID is taken from its Id.
            new CustomTextDb(mDbConnection, mUseDbIdentity).Add(field.NameText);
            // TargetTable and DataType are stored as ints and written only here, because Update
            // changes just the name text.
            field.ID = InsertWithId(mDbConnection, mUseDbIdentity, "UserDefinedFields", new List<(string, DbParameter)>
            {
                ("TargetTable", P("@targetTable", SqlDbType.Int, (int)field.TargetTable)),
                ("DataType", P("@dataType", SqlDbType.Int, (int)field.DataType)),
                ("NameTextID", P("@nameTextId", SqlDbType.Int, field.NameText.Id)),
            }, field.ID);
        }

        public void Add(List<WcfUserDefinedField> items)
        {
            items.ForEach(Add);
        }

        /// <summary>
        /// Only the name of a field changes: its table and type are those of its column
        /// </summary>
        public void Update(WcfUserDefinedField field)
        {
            new CustomTextDb(mDbConnection, mUseDbIdentity).UpdateForRow("UserDefinedFields", "NameTextID", field.ID, field.NameText);
        }

        public void Delete(WcfUserDefinedField field)
        {
            // Only the table name, the NameTextID column and the field's ID are passed on.
            new CustomTextDb(mDbConnection, mUseDbIdentity).DeleteWithRow("UserDefinedFields", "NameTextID", field.ID);
        }
    }
}
