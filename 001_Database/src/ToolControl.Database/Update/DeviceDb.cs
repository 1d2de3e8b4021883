/*
 * Writes rows of the Devices table, where a device is identified by its SerialNumber rather than
 * by a generated ID. Add and Update share the columns from Values; only Add writes SerialNumber
 * itself. UpdateEquipmentInformation merges new equipment details into the object and saves them
 * on a connection that it opens and closes itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the Devices table
    /// </summary>
    public class DeviceDb : IDbUpdaterBulk<WcfDevice>
    {
        private readonly DbConnection mDbConnection;

        public DeviceDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfDevice device)
        {
            var values = Values(device);
            // SerialNumber is added only on insert; Update keeps it out of the SET list and uses
            // it to find the row.
            values.Add(("SerialNumber", P("@serialNumber", SqlDbType.Char, device.SerialNumber)));
            Insert(mDbConnection, "Devices", values);
        }

        public void Add(List<WcfDevice> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfDevice device)
        {
            DbAccess.Update(mDbConnection, "Devices", Values(device), "SerialNumber = @serialNumber", P("@serialNumber", SqlDbType.Char, device.SerialNumber));
        }

        //  What the device runs on, written to its row where given; a null leaves the stored value
        public static void UpdateEquipmentInformation(DbConnectionStringBuilder connectionString, WcfDevice device, string pcInfo, string osVersion, Func<string> hwInfo)
        {
            device.PcInfo = pcInfo ?? device.PcInfo;
            device.OsVersion = osVersion ?? device.OsVersion;
            // The hwInfo delegate is called only when one is given, and if it returns null, the
            // value already on the device is kept.
            device.HwInfo = hwInfo?.Invoke() ?? device.HwInfo;
            // A fresh connection is built from the connection string for this single update and is
            // disposed when the using block ends.
            using (var conn = DalFactory.GetDbConnection(connectionString))
            {
                conn.Open();
                new DeviceDb(conn).Update(device);
            }
        }

        private static List<(string, DbParameter)> Values(WcfDevice device)
        {
            return new List<(string, DbParameter)>
            {
                ("SoftwareVersion", P("@softwareVersion", SqlDbType.NVarChar, device.SoftwareVersion ?? string.Empty)),
                ("LastConnect", P("@lastConnect", SqlDbType.DateTime, device.LastConnect)),
                ("InventoryLocationID", P("@inventoryLocationId", SqlDbType.Int, device.InventoryLocationId)),
                ("ToolID", P("@toolId", SqlDbType.Int, device.ToolId)),
                ("DetectionTolerance", P("@detectionTolerance", SqlDbType.Int, device.DetectionTolerance)),
                ("PcInfo", P("@pcInfo", SqlDbType.NVarChar, device.PcInfo)),
                ("OsVersion", P("@osVersion", SqlDbType.NVarChar, device.OsVersion)),
                ("HwInfo", P("@hwInfo", SqlDbType.NVarChar, device.HwInfo)),
            };
        }
    }
}
