/*
 * Reads Devices rows into WcfDevice objects, keyed by a serial number string rather than an int
 * ID. The PrimaryKey and GetPrimaryKeyFilters overrides tell the shared base how to find one
 * device by that key. Three lookups fetch the device at an inventory location, the device holding
 * a tool, or the device named by this database's own SerialNumber parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Devices table, keyed by serial number
    /// </summary>
    public class WcfDeviceGetter : AbstractGetter<WcfDevice, string>
    {
        public WcfDeviceGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Devices";

        protected override string LocalAlias => "dev";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "SerialNumber", "SoftwareVersion", "LastConnect", "InventoryLocationID", "ToolID", "DetectionTolerance", "PcInfo", "OsVersion", "HwInfo"
        };

        /// <summary>
        /// Uses the alias_column form under which the select list names the serial number column,
        /// e.g. dev_SerialNumber when Alias is dev.
        /// </summary>
        internal override string PrimaryKey => Alias + "_SerialNumber";

        /// <summary>
        /// Returns one condition together with its matching parameter, and the serial number is
        /// bound as Char.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(string key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".SerialNumber = @serialNumber", DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, key))
            };
        }

        public WcfDevice GetByInventoryLocationId(int inventoryLocationId)
        {
            return Get(GetDbQuery(Alias + ".InventoryLocationID = @locationId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, inventoryLocationId) }).FirstOrDefault();
        }

        /// <summary>
        /// The device this database belongs to: the row whose serial number is the SerialNumber device parameter (none on the server's database)
        /// </summary>
        public WcfDevice GetForCurrentDevice()
        {
            // The subquery reads the serial number from the Parameters row named SerialNumber.
            // When no such row exists it yields NULL, the comparison matches nothing and the
            // result is null.
            return Get(GetDbQuery(Alias + ".SerialNumber = (SELECT ValueText FROM Parameters WHERE Name = @name)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@name", SqlDbType.VarChar, ParameterNamesDevice.SerialNumber.ToString()) }).FirstOrDefault();
        }

        public WcfDevice GetByToolId(int toolId)
        {
            return Get(GetDbQuery(Alias + ".ToolID = @toolId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId) }).FirstOrDefault();
        }

        public override WcfDevice ExtractFromDataReader(DbDataReader dr)
        {
            var serialNumber = ReadString(dr, "SerialNumber");
            // A null serial number means there is no device row, as with an unmatched left join,
            // so null is returned instead of an empty device.
            if (serialNumber == null)
            {
                return null;
            }
            // InventoryLocationID and DetectionTolerance are read as non-null ints, while
            // LastConnect and ToolID stay null when unset.
            return new WcfDevice
            {
                SerialNumber = serialNumber,
                SoftwareVersion = ReadString(dr, "SoftwareVersion"),
                LastConnect = ReadNullableDateTime(dr, "LastConnect"),
                InventoryLocationId = ReadInt(dr, "InventoryLocationID"),
                ToolId = ReadNullableInt(dr, "ToolID"),
                DetectionTolerance = ReadInt(dr, "DetectionTolerance"),
                PcInfo = ReadString(dr, "PcInfo"),
                OsVersion = ReadString(dr, "OsVersion"),
                HwInfo = ReadString(dr, "HwInfo"),
            };
        }
    }
}
