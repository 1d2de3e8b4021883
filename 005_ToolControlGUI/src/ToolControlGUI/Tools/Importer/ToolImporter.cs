/*
 * Imports the rows of a table as new tools through the shared importer base. ExecuteImport checks
 * every row inside one database connection and builds a new-tool update for each. The updates are
 * sent in one call only after all rows pass. If a parent tool was given, a second call then sets
 * the parent's kit to the kept kit tools plus the tools that came back with ids. A bad row throws
 * a validation error naming its row, and nothing is sent.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Validators;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer
{
    /// <summary>
    /// Adds a tool for each row of a file (part number of an active master tool, serial number, customer id) at the device,
    /// homed at the given location; with a parent tool the new tools join its kit, after the kit tools given
    /// </summary>
    public class ToolImporter : AbstractImporter
    {
        private readonly int mDeviceLocationId;
        private readonly int? mParentToolId;
        private readonly WcfToolsParentChild[] mKeptKitTools;
        private readonly int mHomeLocationId;

        public ToolImporter(int deviceLocationId, IDisplayManagerInfo info, int? parentToolId = null, WcfToolsParentChild[] keptKitTools = null,
            int? homeLocationId = null) : base(info)
        {
            mDeviceLocationId = deviceLocationId;
            mParentToolId = parentToolId;
            mKeptKitTools = keptKitTools ?? new WcfToolsParentChild[0];
            // Without a home location, tools are homed at the device location, which is then also
            // where permissions are checked.
            mHomeLocationId = homeLocationId ?? deviceLocationId;
        }

        public override string DisplayName => $"{GUIStrings.Import}: {GUIStrings.Tools}";
        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.ImportSelectHeaderRowError;
        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.ImportHeaderChoiceChangeError;
        public override ConditionLocations ImportExecuteLocation => ConditionLocations.ImportExecuteError;

        protected override int? GetPermissionLocationId()
        {
            return mHomeLocationId;
        }

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions> { Permissions.AddRemoveModifyToolsBinsEtc };
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>
            {
                new NameId((int)FieldTypes.PartNumber, GUIStrings.PartNumber),
                new NameId((int)FieldTypes.SerialNumber, GUIStrings.SerialNumber),
                new NameId((int)FieldTypes.CustomerId, GUIStrings.CustomerId),
            };
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            int partNumberColumn = FindMappedColumn((int)FieldTypes.PartNumber, mappedColumns);
            int serialNumberColumn = FindMappedColumn((int)FieldTypes.SerialNumber, mappedColumns);
            int customerIdColumn = FindMappedColumn((int)FieldTypes.CustomerId, mappedColumns);
            var updates = new List<WcfToolChangeUpdate>();
            int? localLocationId;

            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // Null when the current device is not found; it is passed to the updater as is.
                localLocationId = new WcfDeviceGetter(dbConnection).GetForCurrentDevice()?.InventoryLocationId;
                // Only active master tools are kept, keyed by part number. When several share a
                // part number, the first from GetAll wins. A part number whose master tools are
                // all deactivated is reported as not found.
                var masterTools = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetAll().Where(mt => !mt.Deactivated)
                    .GroupBy(mt => mt.PartNumber).ToDictionary(g => g.Key, g => g.First());
                var defaultToolGetter = new WcfDefaultToolGetter(dbConnection);

                // Rows before startingRow are skipped. Error row numbers are one more than the
                // index, so rowIndex 4 reports Row: 5.
                for (int rowIndex = startingRow; rowIndex < table.Rows.Count; rowIndex++)
                {
                    DataRow row = table.Rows[rowIndex];
                    string partNumber = GetRequiredStringField(row, partNumberColumn, FieldTypes.PartNumber, ImportExecuteLocation);
                    if (!masterTools.TryGetValue(partNumber, out WcfMasterTool masterTool))
                    {
                        throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>
                        {
                            new ValidationError(-1, ValidationErrorTypes.NotFound, FieldTypes.PartNumber, partNumber, $"{GUIStrings.Row}: {rowIndex + 1}")
                        });
                    }

                    // The second argument is the default tool matching the part number and issue
                    // behaviour, or -1 when none matches.
                    var tool = new WcfTool(masterTool.Id,
                        defaultToolGetter.GetByPartNumberAndIssueBehavior(masterTool.PartNumber, masterTool.IssueBehavior)?.Id ?? -1,
                        mDeviceLocationId, mHomeLocationId, null, -1)
                    {
                        SerialNumber = GetOptionalStringField(row, serialNumberColumn),
                        CustomerID = GetOptionalStringField(row, customerIdColumn),
                    };
                    ValidationError error = null;
                    // Checks stop at the first failure, and whenever error is still null the
                    // Duplicate error is used. Example: two rows with customer id C7 each pass the
                    // database check, but the second fails here. Rows without a customer id never
                    // collide.
                    if (!WcfToolValidator.ValidateSerialNumber(-1, tool.SerialNumber, ref error)
                        || !WcfToolValidator.ValidateCustomerId(-1, tool.CustomerID, mDeviceLocationId, dbConnection, false, ref error)
                        || updates.Any(u => tool.CustomerID != null && u.ToolChange.CustomerID == tool.CustomerID))
                    {
                        throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>
                        {
                            error ?? new ValidationError(-1, ValidationErrorTypes.Duplicate, FieldTypes.CustomerId, tool.CustomerID, $"{GUIStrings.Row}: {rowIndex + 1}")
                        });
                    }
                    // -1 marks a new tool; the kit step below treats updates whose Id is above 0
                    // after the call as the tools that were created.
                    updates.Add(new WcfToolChangeUpdate(-1, tool));
                }
            }

            Log.Write($"{DisplayName}: adding {updates.Count} tools at device {mDeviceLocationId}");
            // All rows go in one updater call, made after the connection is closed.
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, updates, mDeviceLocationId, localLocationId);

            // Skipped when no tool got an id, so the parent's kit is left as it was.
            if (mParentToolId.HasValue && updates.Any(u => u.Id > 0))
            {
                // Kept kit tools come first, then each created tool as a child of the parent with
                // its master tool id; the whole array is sent as the parent's kit. Example: 2 kept
                // and 3 created tools give a kit of 5.
                var kitTools = mKeptKitTools.Concat(updates.Where(u => u.Id > 0)
                    .Select(u => new WcfToolsParentChild(mParentToolId.Value, u.Id, null, u.ToolChange.MasterToolID))).ToArray();
                ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, new WcfToolChangeUpdate(mParentToolId.Value, kitTools: kitTools),
                    mDeviceLocationId, localLocationId);
            }
        }
    }
}
