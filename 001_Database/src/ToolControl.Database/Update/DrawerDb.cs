/*
 * Holds the writers for the storage tables of a device: Pockets, ROIs, Pallets, PocketSignatures,
 * DrawerData and Batteries. Each class keeps the connection it was given and builds parameterized
 * SQL through the DbAccess helpers. Pockets and ROIs get IDs from InsertWithId; the other tables
 * are written with plain INSERT statements. DrawerDataDb also reads drawer rows and combines them
 * with issued tools to fill display states. BatteryDb replaces a device's battery rows with the
 * batteries it reported as present, moving each serial number to that device.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the Pockets table
    /// </summary>
    public class PocketsDb : IDbUpdaterBulk<WcfPocket>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Passed to InsertWithId to decide where a new pocket's ID comes from.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public PocketsDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfPocket pocket)
        {
            var values = Values(pocket);
            // The returned ID is stored back on the pocket, so it can be used right away as the
            // key for signatures or pallets.
            pocket.ID = InsertWithId(mDbConnection, mUseDbIdentity, "Pockets", values, pocket.ID);
        }

        public void Add(List<WcfPocket> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfPocket pocket)
        {
            DbAccess.Update(mDbConnection, "Pockets", Values(pocket), "ID = @id", P("@id", SqlDbType.Int, pocket.ID));
        }

        public void Delete(int pocketId)
        {
            NonQuery(mDbConnection, "DELETE FROM Pockets WHERE ID = @id", P("@id", SqlDbType.Int, pocketId));
        }

        private static List<(string, DbParameter)> Values(WcfPocket p)
        {
            // Add and Update both write these columns; ID goes only to InsertWithId or into the
            // WHERE clause.
            return new List<(string, DbParameter)>
            {
                ("LocationID", P("@locationId", SqlDbType.Int, p.LocationID)),
                ("Drawer", P("@drawer", SqlDbType.Int, p.Drawer)),
                ("Tolerance", P("@tolerance", SqlDbType.Int, p.Tolerance)),
                ("ROIID", P("@roiId", SqlDbType.Int, p.ROIID)),
                ("MasterToolID", P("@masterToolId", SqlDbType.Int, p.MasterToolID)),
                ("FoamFilePartNumber", P("@foamFilePartNumber", SqlDbType.NVarChar, p.FoamFilePartNumber)),
                ("FoamFileSNumber", P("@foamFileSNumber", SqlDbType.Int, p.FoamFileSNumber)),
            };
        }
    }

    /// <summary>
    /// Writes the ROIs table
    /// </summary>
    public class RoiDb : IDbUpdaterBulk<WcfRoi>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public RoiDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfRoi roi)
        {
            var values = Values(roi);
            // The returned ID is written back, so a pocket's ROIID can be set from this object
            // after the insert.
            roi.ID = InsertWithId(mDbConnection, mUseDbIdentity, "ROIs", values, roi.ID);
        }

        public void Add(List<WcfRoi> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfRoi roi)
        {
            DbAccess.Update(mDbConnection, "ROIs", Values(roi), "ID = @id", P("@id", SqlDbType.Int, roi.ID));
        }

        public void Delete(int roiId)
        {
            NonQuery(mDbConnection, "DELETE FROM ROIs WHERE ID = @id", P("@id", SqlDbType.Int, roiId));
        }

        private static List<(string, DbParameter)> Values(WcfRoi r)
        {
            // Add and Update both use this list, so a change here affects both.
            return new List<(string, DbParameter)>
            {
                ("X", P("@x", SqlDbType.Int, r.X)), ("Y", P("@y", SqlDbType.Int, r.Y)),
                ("Width", P("@width", SqlDbType.Int, r.Width)), ("Height", P("@height", SqlDbType.Int, r.Height)),
            };
        }
    }

    /// <summary>
    /// Writes the Pallets table
    /// </summary>
    public class PalletsDb : IDbUpdaterBulk<WcfPallet>
    {
        private readonly DbConnection mDbConnection;

        public PalletsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfPallet pallet)
        {
            // A pallet has no ID column here; each call inserts one row pairing a pallet pocket
            // with a tool pocket at a location.
            NonQuery(mDbConnection, "INSERT INTO Pallets (LocationID, PalletPocketID, ToolPocketID) VALUES (@locationId, @palletPocketId, @toolPocketId)",
                P("@locationId", SqlDbType.Int, pallet.LocationID), P("@palletPocketId", SqlDbType.Int, pallet.PalletPocketID), P("@toolPocketId", SqlDbType.Int, pallet.ToolPocketID));
        }

        public void Add(List<WcfPallet> items)
        {
            items.ForEach(Add);
        }
    }

    /// <summary>
    /// Writes the PocketSignatures table of a device
    /// </summary>
    public class PocketSignaturesDb : IDbUpdaterBulk<WcfPocketSignature>
    {
        private readonly DbConnection mDbConnection;

        public PocketSignaturesDb(DbConnection dbConnection, int deviceLocationId)
        {
            mDbConnection = dbConnection;
        }

        public WcfPocketSignature GetByPocketId(int pocketId)
        {
            // Returns the first matching row, or null when the pocket has no signature.
            // TimeUpdated is marked as UTC after reading, so callers compare it as UTC.
            return Read(mDbConnection, "SELECT PocketID, TimeUpdated, TrainingType, Signature, Constants FROM PocketSignatures WHERE PocketID = @pocketId", dr => new WcfPocketSignature
            {
                PocketID = Convert.ToInt32(dr[0]),
                TimeUpdated = DateTime.SpecifyKind(Convert.ToDateTime(dr[1]), DateTimeKind.Utc),
                TrainingType = (PocketTrainingTypes)Convert.ToInt32(dr[2]),
                Signature = dr[3] as string,
                Constants = dr[4] as string,
            }, P("@pocketId", SqlDbType.Int, pocketId)).FirstOrDefault();
        }

        public void Add(WcfPocketSignature signature)
        {
            // This inserts a row without checking for an existing one; to replace a pocket's
            // signature, call Delete first.
            NonQuery(mDbConnection, "INSERT INTO PocketSignatures (PocketID, TimeUpdated, TrainingType, Signature, Constants) VALUES (@pocketId, @timeUpdated, @trainingType, @signature, @constants)",
                P("@pocketId", SqlDbType.Int, signature.PocketID), P("@timeUpdated", SqlDbType.DateTime, signature.TimeUpdated),
                P("@trainingType", SqlDbType.Int, (int)signature.TrainingType), P("@signature", SqlDbType.NVarChar, signature.Signature),
                P("@constants", SqlDbType.NVarChar, signature.Constants));
        }

        public void Add(List<WcfPocketSignature> items)
        {
            items.ForEach(Add);
        }

        public void Delete(int pocketId)
        {
            // Removes every signature row of the pocket.
            NonQuery(mDbConnection, "DELETE FROM PocketSignatures WHERE PocketID = @pocketId", P("@pocketId", SqlDbType.Int, pocketId));
        }
    }

    /// <summary>
    /// Reads the DrawerData table of a device
    /// </summary>
    public class DrawerDataDb : IDbUpdaterBulk<WcfDrawerData>
    {
        private readonly DbConnection mDbConnection;

        public DrawerDataDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfDrawerData> items)
        {
            // Each drawer is inserted with its own statement, and an empty list writes nothing.
            foreach (var d in items)
            {
                NonQuery(mDbConnection, @"INSERT INTO DrawerData (DrawerNumber, ValidCameraTraining, CameraTrainingDateTime, ValidSignatureTraining, FullSignatureTrainingDateTime,
                    HasIndividualSignatureTraining, IndividualSignatureTrainingDateTime, BadScan, BadScanDateTime)
                    VALUES (@drawer, @validCamera, @cameraTime, @validSignature, @fullSignatureTime, @hasIndividual, @individualTime, @badScan, @badScanTime)",
                    P("@drawer", SqlDbType.Int, d.DrawerNumber), P("@validCamera", SqlDbType.Bit, d.ValidCameraTraining), P("@cameraTime", SqlDbType.DateTime, d.CameraTrainingDateTime),
                    P("@validSignature", SqlDbType.Bit, d.ValidSignatureTraining), P("@fullSignatureTime", SqlDbType.DateTime, d.FullSignatureTrainingDateTime),
                    P("@hasIndividual", SqlDbType.Bit, d.HasIndividualSignatureTraining), P("@individualTime", SqlDbType.DateTime, d.IndividualSignatureTrainingDateTime),
                    P("@badScan", SqlDbType.Bit, d.BadScan), P("@badScanTime", SqlDbType.DateTime, d.BadScanDateTime));
            }
        }

        public WcfDrawerData GetByDrawerNumber(int drawer)
        {
            // Columns are read by name, so SELECT * does not depend on column order. The result is
            // the first matching row, or null when the drawer number has no row.
            return Read(mDbConnection, "SELECT * FROM DrawerData WHERE DrawerNumber = @drawer", dr => new WcfDrawerData(Convert.ToInt32(dr["DrawerNumber"]))
            {
                ValidCameraTraining = Convert.ToBoolean(dr["ValidCameraTraining"]),
                CameraTrainingDateTime = Convert.ToDateTime(dr["CameraTrainingDateTime"]),
                ValidSignatureTraining = Convert.ToBoolean(dr["ValidSignatureTraining"]),
                FullSignatureTrainingDateTime = Convert.ToDateTime(dr["FullSignatureTrainingDateTime"]),
                HasIndividualSignatureTraining = Convert.ToBoolean(dr["HasIndividualSignatureTraining"]),
                IndividualSignatureTrainingDateTime = Convert.ToDateTime(dr["IndividualSignatureTrainingDateTime"]),
                BadScan = Convert.ToBoolean(dr["BadScan"]),
                BadScanDateTime = Convert.ToDateTime(dr["BadScanDateTime"]),
            }, P("@drawer", SqlDbType.Int, drawer)).FirstOrDefault();
        }

        public void Add(WcfDrawerData d)
        {
            // A single drawer is inserted by passing a one-item list to the list overload.
            Add(new List<WcfDrawerData> { d });
        }

        public void Update(WcfDrawerData d)
        {
            // The row is found by DrawerNumber, which is never changed by this update.
            NonQuery(mDbConnection, @"UPDATE DrawerData SET ValidCameraTraining = @validCamera, CameraTrainingDateTime = @cameraTime, ValidSignatureTraining = @validSignature,
                FullSignatureTrainingDateTime = @fullSignatureTime, HasIndividualSignatureTraining = @hasIndividual, IndividualSignatureTrainingDateTime = @individualTime,
                BadScan = @badScan, BadScanDateTime = @badScanTime WHERE DrawerNumber = @drawer",
                P("@drawer", SqlDbType.Int, d.DrawerNumber), P("@validCamera", SqlDbType.Bit, d.ValidCameraTraining), P("@cameraTime", SqlDbType.DateTime, d.CameraTrainingDateTime),
                P("@validSignature", SqlDbType.Bit, d.ValidSignatureTraining), P("@fullSignatureTime", SqlDbType.DateTime, d.FullSignatureTrainingDateTime),
                P("@hasIndividual", SqlDbType.Bit, d.HasIndividualSignatureTraining), P("@individualTime", SqlDbType.DateTime, d.IndividualSignatureTrainingDateTime),
                P("@badScan", SqlDbType.Bit, d.BadScan), P("@badScanTime", SqlDbType.DateTime, d.BadScanDateTime));
        }

        public List<WcfDrawerData> GetListOfAll()
        {
            // The drawer numbers are read in ascending order, and then each drawer is loaded in
            // full with its own GetByDrawerNumber query, so the result keeps that order.
            return Read(mDbConnection, "SELECT DrawerNumber FROM DrawerData ORDER BY DrawerNumber", dr => Convert.ToInt32(dr[0])).Select(GetByDrawerNumber).ToList();
        }

        /// <summary>
        /// A drawer is trained when its cameras and its signatures are; it has issued tools when a tool of one of its pockets is issued (to the employee, for his flags)
        /// </summary>
        public void RefreshDrawerStates(List<DisplayClasses.DrawerStateDisplay> drawerStates, int employeeId)
        {
            // ToDictionary throws if two rows share a DrawerNumber.
            var drawers = GetListOfAll().ToDictionary(d => d.DrawerNumber);
            // Each issued tool is linked through its pocket to a drawer, giving one (drawer,
            // employee) pair per issued tool.
            var issued = Read(mDbConnection, @"SELECT p.Drawer, it.EmployeeID FROM IssuedTools it
                INNER JOIN Tools t ON t.ID = it.ToolID INNER JOIN Pockets p ON p.ID = t.PocketID", dr => (Drawer: Convert.ToInt32(dr[0]), EmployeeId: Convert.ToInt32(dr[1])));
            foreach (var state in drawerStates)
            {
                // A drawer with no DrawerData row counts as untrained. For example, a drawer with
                // ValidCameraTraining true and ValidSignatureTraining false is also untrained.
                state.IsTrained = drawers.TryGetValue(state.Id, out var d) && d.ValidCameraTraining && d.ValidSignatureTraining;
                state.HasIssuedTools = issued.Any(i => i.Drawer == state.Id);
                // For example, if drawer 2 holds issued tools only for employee 5, then for
                // employeeId 8 HasIssuedTools is true and EmployeeHasIssuedTools is false.
                state.EmployeeHasIssuedTools = issued.Any(i => i.Drawer == state.Id && i.EmployeeId == employeeId);
                // Zero and positive IDs count as valid, and a negative ID such as -1 does not.
                state.EmployeeIsValid = employeeId >= 0;
            }
        }
    }

    /// <summary>
    /// Writes the Batteries table: the batteries in the slots of the devices
    /// </summary>
    public class BatteryDb : IDbUpdaterBulk<WcfBattery>
    {
        /// <summary>
        /// The same list is used for SELECT and INSERT, so the order of the VALUES list in Add must
        /// match it.
        /// </summary>
        private const string COLUMNS = "SerialNumber, Slot, UpsSlot, LocationID, ChargeLevel, ChargeCapacity, BatteryState, LastUpdatedTime, ManufacturingDate, TemperatureDegF, ChargingStatus, SafetyStatus";
        private readonly DbConnection mDbConnection;

        public BatteryDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public List<WcfBattery> GetListOfAll()
        {
            // LastUpdatedTime is marked as UTC, while ManufacturingDate keeps the kind given by
            // Convert.ToDateTime.
            return Read(mDbConnection, $"SELECT {COLUMNS} FROM Batteries ORDER BY LocationID, UpsSlot, Slot", dr => new WcfBattery
            {
                SerialNumber = dr["SerialNumber"] as string,
                Slot = Convert.ToInt32(dr["Slot"]),
                UpsSlot = Convert.ToBoolean(dr["UpsSlot"]),
                LocationID = Convert.ToInt32(dr["LocationID"]),
                ChargeLevel = Convert.ToInt32(dr["ChargeLevel"]),
                ChargeCapacity = Convert.ToInt32(dr["ChargeCapacity"]),
                BatteryState = (BatteryState)Convert.ToInt32(dr["BatteryState"]),
                LastUpdatedTime = DateTime.SpecifyKind(Convert.ToDateTime(dr["LastUpdatedTime"]), DateTimeKind.Utc),
                ManufacturingDate = Convert.ToDateTime(dr["ManufacturingDate"]),
                TemperatureDegF = Convert.ToDouble(dr["TemperatureDegF"]),
                ChargingStatus = Convert.ToInt32(dr["ChargingStatus"]),
                SafetyStatus = Convert.ToInt32(dr["SafetyStatus"]),
            });
        }

        public void Add(WcfBattery battery)
        {
            NonQuery(mDbConnection, $@"INSERT INTO Batteries ({COLUMNS}) VALUES (@serialNumber, @slot, @upsSlot, @locationId, @chargeLevel, @chargeCapacity,
                @batteryState, @lastUpdatedTime, @manufacturingDate, @temperature, @chargingStatus, @safetyStatus)",
                P("@serialNumber", SqlDbType.NVarChar, battery.SerialNumber), P("@slot", SqlDbType.Int, battery.Slot), P("@upsSlot", SqlDbType.Bit, battery.UpsSlot),
                P("@locationId", SqlDbType.Int, battery.LocationID), P("@chargeLevel", SqlDbType.Int, battery.ChargeLevel),
                P("@chargeCapacity", SqlDbType.Int, battery.ChargeCapacity), P("@batteryState", SqlDbType.Int, (int)battery.BatteryState),
                P("@lastUpdatedTime", SqlDbType.DateTime, battery.LastUpdatedTime), P("@manufacturingDate", SqlDbType.DateTime, battery.ManufacturingDate),
                P("@temperature", SqlDbType.Float, battery.TemperatureDegF), P("@chargingStatus", SqlDbType.Int, battery.ChargingStatus),
                P("@safetyStatus", SqlDbType.Int, battery.SafetyStatus));
        }

        public void Add(List<WcfBattery> items)
        {
            items.ForEach(Add);
        }

        public void DeleteAll()
        {
            // Removes the rows of every device, not just one.
            NonQuery(mDbConnection, "DELETE FROM Batteries");
        }

        /// <summary>
        /// The batteries of a device become the ones it reported present; a serial number seen elsewhere moves here
        /// </summary>
        public void UpdateBatteryStatesForLocation(int deviceLocationId, List<WcfBattery> batteries)
        {
            // All of the device's rows are cleared first, so a battery that is no longer reported
            // disappears.
            NonQuery(mDbConnection, "DELETE FROM Batteries WHERE LocationID = @locationId", P("@locationId", SqlDbType.Int, deviceLocationId));
            // Only batteries whose state IsBatteryPresent accepts are stored again.
            foreach (var battery in batteries.Where(b => b.BatteryState.IsBatteryPresent()))
            {
                // Deleting by serial number anywhere keeps a battery from being listed twice. For
                // example, if S1 was stored at location 4 and location 9 reports it, the row at 4
                // is removed and S1 is inserted at 9.
                NonQuery(mDbConnection, "DELETE FROM Batteries WHERE SerialNumber = @serialNumber", P("@serialNumber", SqlDbType.NVarChar, battery.SerialNumber));
                // This sets LocationID on the caller's own battery object before it is inserted.
                battery.LocationID = deviceLocationId;
                Add(battery);
            }
        }
    }
}
