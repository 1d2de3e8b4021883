/*
 * Two bulk writers share one DbConnection and send parameterised statements through
 * DbAccess.NonQuery. The first keeps the parent-child rows that make up a kit master tool, each
 * with minimum and reload quantities and a generic location. The second keeps one
 * SignatureConstants text per master tool. Neither class reads rows before writing, so the caller
 * decides whether a row already exists.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the MasterToolsParentChild table: the kit template of a kit master tool
    /// </summary>
    public class MasterToolsParentChildDb : IDbUpdaterBulk<WcfMasterToolParentChild>
    {
        private readonly DbConnection mDbConnection;

        public MasterToolsParentChildDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Issues one INSERT per item, in list order. An empty list writes nothing, and nothing
        /// here stops the same parent-child pair from being added twice.
        /// </summary>
        public void Add(List<WcfMasterToolParentChild> items)
        {
            foreach (var item in items)
            {
                NonQuery(mDbConnection, @"INSERT INTO MasterToolsParentChild (ParentId, ChildId, MinQuantity, ReloadQuantity, LocationGenericsId)
                    VALUES (@parentId, @childId, @minQuantity, @reloadQuantity, @locationGenericsId)",
                    P("@parentId", SqlDbType.Int, item.ParentId), P("@childId", SqlDbType.Int, item.ChildId), P("@minQuantity", SqlDbType.Decimal, item.MinQuantity),
                    P("@reloadQuantity", SqlDbType.Decimal, item.ReloadQuantity), P("@locationGenericsId", SqlDbType.Int, item.LocationGenericsId));
            }
        }

        /// <summary>
        /// Removes every child row of one parent, which clears that kit's whole template.
        /// </summary>
        public void DeleteByParentId(int parentId)
        {
            NonQuery(mDbConnection, "DELETE FROM MasterToolsParentChild WHERE ParentId = @id", P("@id", SqlDbType.Int, parentId));
        }

        /// <summary>
        /// Removes the tool from every kit template that lists it as a child.
        /// </summary>
        public void DeleteByChildId(int childId)
        {
            NonQuery(mDbConnection, "DELETE FROM MasterToolsParentChild WHERE ChildId = @id", P("@id", SqlDbType.Int, childId));
        }
    }

    /// <summary>
    /// Writes the MasterToolsData table: data a device trains for a master tool
    /// </summary>
    public class MasterToolsDataDb : IDbUpdaterBulk<WcfMasterToolData>
    {
        private readonly DbConnection mDbConnection;

        public MasterToolsDataDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfMasterToolData data)
        {
            NonQuery(mDbConnection, "INSERT INTO MasterToolsData (MasterToolID, SignatureConstants) VALUES (@id, @constants)",
                P("@id", SqlDbType.Int, data.MasterToolId), P("@constants", SqlDbType.NVarChar, data.SignatureConstants));
        }

        /// <summary>
        /// Adds each item through the single-row Add, one INSERT apiece.
        /// </summary>
        public void Add(List<WcfMasterToolData> items)
        {
            items.ForEach(Add);
        }

        /// <summary>
        /// Changes only SignatureConstants, matching on MasterToolID. When no row has that id,
        /// nothing is written, because this does not fall back to an insert.
        /// </summary>
        public void Update(WcfMasterToolData data)
        {
            NonQuery(mDbConnection, "UPDATE MasterToolsData SET SignatureConstants = @constants WHERE MasterToolID = @id",
                P("@id", SqlDbType.Int, data.MasterToolId), P("@constants", SqlDbType.NVarChar, data.SignatureConstants));
        }

        public void Delete(int masterToolId)
        {
            NonQuery(mDbConnection, "DELETE FROM MasterToolsData WHERE MasterToolID = @id", P("@id", SqlDbType.Int, masterToolId));
        }
    }
}
