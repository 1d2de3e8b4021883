/*
 * Reads and writes single rows of three tables (Tags, TrackingBags and PersonalTools), each class
 * keeping the connection it is given and running one parameterized statement per call. Tags are
 * found, inserted and deleted by their tag text. A tracking bag row holds nothing but its
 * generated id, which Add hands back. Personal tools use one column list for both insert and
 * update, and the id the database generates on insert is written back onto the object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Reads and writes single rows of the Tags table
    /// </summary>
    public class TagDb
    {
        private readonly DbConnection mDbConnection;

        public TagDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Returns null when no row has that tag; the four id columns are read through NullableInt,
        /// so each may come back empty.
        /// </summary>
        public WcfTag GetByTag(string tag)
        {
            return Read(mDbConnection, "SELECT Tag, ToolID, LocationID, MasterToolID, TrackingID FROM Tags WHERE Tag = @tag",
                dr => new WcfTag(dr[0] as string, NullableInt(dr[1]), NullableInt(dr[2]), NullableInt(dr[3]), NullableInt(dr[4])),
                P("@tag", SqlDbType.NVarChar, tag)).FirstOrDefault();
        }

        public void Add(WcfTag tag)
        {
            NonQuery(mDbConnection, "INSERT INTO Tags (Tag, ToolID, LocationID, MasterToolID, TrackingID) VALUES (@tag, @toolId, @locationId, @masterToolId, @trackingId)",
                P("@tag", SqlDbType.NVarChar, tag.Tag), P("@toolId", SqlDbType.Int, tag.ToolID), P("@locationId", SqlDbType.Int, tag.LocationID),
                P("@masterToolId", SqlDbType.Int, tag.MasterToolID), P("@trackingId", SqlDbType.Int, tag.TrackingID));
        }

        public void Delete(string tag)
        {
            NonQuery(mDbConnection, "DELETE FROM Tags WHERE Tag = @tag", P("@tag", SqlDbType.NVarChar, tag));
        }
    }

    /// <summary>
    /// Writes the TrackingBags table (service): a bag is only its id, its tag names it
    /// </summary>
    public class TrackingBagDb
    {
        private readonly DbConnection mDbConnection;

        public TrackingBagDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Inserts a row made only of default values and returns the ID the database generated for
        /// it, read back by the same command.
        /// </summary>
        public int Add()
        {
            return Convert.ToInt32(Scalar(mDbConnection, $"INSERT INTO TrackingBags {DalFactory.OutputInsertedValue("ID")} DEFAULT VALUES; {DalFactory.SELECT_LAST_INSERTED_ROW}"));
        }

        public void Delete(int trackingBagId)
        {
            NonQuery(mDbConnection, "DELETE FROM TrackingBags WHERE ID = @id", P("@id", SqlDbType.Int, trackingBagId));
        }
    }

    /// <summary>
    /// Writes the PersonalTools table (service): tools an employee owns and brings in for processing
    /// </summary>
    public class PersonalToolsDb
    {
        private readonly DbConnection mDbConnection;

        public PersonalToolsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public WcfPersonalTool GetById(int id)
        {
            // StatusFlags is stored signed; the unchecked cast turns a negative stored value back
            // into the same bits, so -9223372036854775808 reads back as 9223372036854775808.
            return Read(mDbConnection, "SELECT ID, OwnerID, PartNumber, Description, Notes, StatusFlags FROM PersonalTools WHERE ID = @id", dr => new WcfPersonalTool
            {
                Id = Convert.ToInt32(dr[0]),
                OwnerId = Convert.ToInt32(dr[1]),
                PartNumber = dr[2] as string,
                Description = dr[3] as string,
                Notes = dr[4] as string,
                StatusFlags = unchecked((ulong)Convert.ToInt64(dr[5])),
            }, P("@id", SqlDbType.Int, id)).FirstOrDefault();
        }

        public void Add(WcfPersonalTool tool)
        {
            // Overwrites the tool's Id with the identity value the insert produced, so the caller
            // holds the stored id afterwards.
            tool.Id = InsertIdentity(mDbConnection, "PersonalTools", "ID", Values(tool));
        }

        public void Update(WcfPersonalTool tool)
        {
            // Writes every column from Values to the row with this Id.
            DbAccess.Update(mDbConnection, "PersonalTools", Values(tool), "ID = @id", P("@id", SqlDbType.Int, tool.Id));
        }

        public void Delete(WcfPersonalTool tool)
        {
            NonQuery(mDbConnection, "DELETE FROM PersonalTools WHERE ID = @id", P("@id", SqlDbType.Int, tool.Id));
        }

        /// <summary>
        /// Add and Update both take their columns from here, so they always write the same set;
        /// StatusFlags goes in as a signed 64-bit value, e.g. flags with only the top bit set
        /// (9223372036854775808) are stored as -9223372036854775808.
        /// </summary>
        private static List<(string, DbParameter)> Values(WcfPersonalTool tool)
        {
            return new List<(string, DbParameter)>
            {
                ("OwnerID", P("@ownerId", SqlDbType.Int, tool.OwnerId)),
                ("PartNumber", P("@partNumber", SqlDbType.NVarChar, tool.PartNumber)),
                ("Description", P("@description", SqlDbType.NVarChar, tool.Description)),
                ("Notes", P("@notes", SqlDbType.NVarChar, tool.Notes)),
                ("StatusFlags", P("@statusFlags", SqlDbType.BigInt, (long)tool.StatusFlags)),
            };
        }
    }
}
