/*
 * Maps three drawer layout tables into WCF objects: pockets, the image regions that pockets point
 * to through ROIID, and pallet rows that pair a pallet pocket with a tool pocket. Each getter
 * gives the AbstractGetter base its table name, a short alias and its column list through
 * overrides. The Filter and Get methods each add a WHERE condition whose values are bound as
 * DbParameters from DalFactory rather than written into the SQL text. ExtractFromDataReader turns
 * one reader row into one object.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Pockets table: the trained places of tools in the drawers of a device
    /// </summary>
    public class WcfPocketGetter : AbstractGetter<WcfPocket>
    {
        /// <summary>
        /// The optional alias and join text go straight to the base, which lets this getter be
        /// placed under another getter's query, as WcfStatusTypeGetter does with its text getters.
        /// </summary>
        public WcfPocketGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Pockets";

        protected override string LocalAlias => "pkt";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "LocationID", "Drawer", "Tolerance", "ROIID", "MasterToolID", "FoamFilePartNumber", "FoamFileSNumber"
        };

        /// <summary>
        /// Each condition in the list has its own named parameter, so the drawer and the location
        /// are both bound values and neither appears in the SQL text.
        /// </summary>
        public List<WcfPocket> FilterByDrawerAndDeviceLocation(int drawer, int deviceLocationId)
        {
            return Get(GetDbQuery(new List<string> { Alias + ".Drawer = @drawer", Alias + ".LocationID = @locationId" }),
                new List<DbParameter>
                {
                    DalFactory.GetDbParameter("@drawer", SqlDbType.Int, drawer),
                    DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId)
                });
        }

        public List<WcfPocket> FilterByDeviceLocation(int deviceLocationId)
        {
            return Get(GetDbQuery(Alias + ".LocationID = @locationId"), new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId) });
        }

        /// <summary>
        /// A row whose ID is NULL gives null instead of a pocket. Tolerance and FoamFileSNumber
        /// stay nullable, while the id columns are read as plain ints.
        /// </summary>
        public override WcfPocket ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfPocket
            {
                ID = id.Value,
                LocationID = ReadInt(dr, "LocationID"),
                Drawer = ReadInt(dr, "Drawer"),
                Tolerance = ReadNullableInt(dr, "Tolerance"),
                ROIID = ReadInt(dr, "ROIID"),
                MasterToolID = ReadInt(dr, "MasterToolID"),
                FoamFilePartNumber = ReadString(dr, "FoamFilePartNumber"),
                FoamFileSNumber = ReadNullableInt(dr, "FoamFileSNumber"),
            };
        }
    }

    /// <summary>
    /// Reads the ROIs table: the regions of a drawer image a pocket is seen in
    /// </summary>
    public class WcfRoiGetter : AbstractGetter<WcfRoi>
    {
        public WcfRoiGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "ROIs";

        protected override string LocalAlias => "roi";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "X", "Y", "Width", "Height" };

        public WcfRoi GetByPocketId(int pocketId)
        {
            // The subquery looks up the pocket's ROIID, so one query is enough. If no pocket has
            // that id, the subquery yields NULL, no ROI row matches, and FirstOrDefault returns
            // null.
            return Get(GetDbQuery(Alias + ".ID = (SELECT ROIID FROM Pockets WHERE ID = @pocketId)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@pocketId", SqlDbType.Int, pocketId) }).FirstOrDefault();
        }

        public override WcfRoi ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfRoi { ID = id.Value, X = ReadInt(dr, "X"), Y = ReadInt(dr, "Y"), Width = ReadInt(dr, "Width"), Height = ReadInt(dr, "Height") };
        }
    }

    /// <summary>
    /// Reads the Pallets table: the pockets on a pallet pocket
    /// </summary>
    public class WcfPalletGetter : AbstractGetter<WcfPallet>
    {
        public WcfPalletGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Pallets";

        protected override string LocalAlias => "pal";

        /// <summary>
        /// Pallet rows have no ID column, so the key is the pair of pallet pocket and tool pocket,
        /// written as aliased result names, e.g. pal_PalletPocketID, pal_ToolPocketID.
        /// </summary>
        internal override string PrimaryKey => Alias + "_PalletPocketID, " + Alias + "_ToolPocketID";

        protected override List<string> ColumnNames { get; } = new List<string> { "LocationID", "PalletPocketID", "ToolPocketID" };

        public List<WcfPallet> FilterByDrawerNumber(int drawer)
        {
            // The subquery picks pockets by drawer number only and has no LocationID condition, so
            // pallet rows for that drawer match on every location.
            return Get(GetDbQuery(Alias + ".PalletPocketID IN (SELECT ID FROM Pockets WHERE Drawer = @drawer)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@drawer", SqlDbType.Int, drawer) });
        }

        public override WcfPallet ExtractFromDataReader(DbDataReader dr)
        {
            // Unlike the other getters here, this one does not check a column for NULL first;
            // every column is read with ReadInt.
            return new WcfPallet { LocationID = ReadInt(dr, "LocationID"), PalletPocketID = ReadInt(dr, "PalletPocketID"), ToolPocketID = ReadInt(dr, "ToolPocketID") };
        }
    }
}
