/*
 * Imports maintenance date updates from a mapped spreadsheet table for one maintenance type, and
 * only changes maintenance records that already exist. ExecuteImport finds the mapped columns,
 * loads every record of that type once, then checks each data row: a tool ID is required, a ToolID
 * may appear only once, and the tool must have a record. The row's due and last-maintenance dates
 * are written onto that loaded record. A second connection then finds each tool's home location
 * and checks the current employee's permission for it. The checked records are handed to a mass
 * tool-change update view model, which is launched and then executed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Database;
using ToolControl.Database.Getters;
using GuiShared;
using ToolControlGUI.Shared.Importers;
using ToolControlGUI.Tools.Importer.ToolChangeUpdater;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolMaintenances {
    internal class ToolMaintenanceImporter : AbstractImporter {
        private readonly WcfMaintenanceType mMaintType;
        public ToolMaintenanceImporter(IDisplayManagerInfo info, WcfMaintenanceType maintType) : base(info) {
            mMaintType = maintType;
            // The name shown for the import is the localized tool-maintenance text followed by the
            // maintenance type's display name in parentheses, so each maintenance type gets its
            // own entry.
            DisplayName = GUIStrings.ToolMaintenance + " (" + mMaintType.DisplayName + ")";
        }

        protected override List<Permissions> GetImporterSpecificRequiredPermissions() {
            return new List<Permissions>(){
                Permissions.ImportToolMaintenance
            };
        }

        /// <summary>
        /// No single location is given for the importer-wide permission check. Location permission
        /// is checked for each tool, against its home location, inside ExecuteImport.
        /// </summary>
        protected override int? GetPermissionLocationId() {
            return null;
        }

        /// <summary>
        /// These are the fields offered for column mapping. Each id is a MaintenanceImportFields
        /// value, which FindMappedColumn later uses to find the column chosen for that field.
        /// </summary>
        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields() {
            return new List<NameId> {
                new NameId((int)MaintenanceImportFields.ToolID, GUIStrings.ToolID),
                new NameId((int)MaintenanceImportFields.DueDate, GUIStrings.DueDate),
                new NameId((int)MaintenanceImportFields.LastMaintenanceDate, GUIStrings.MaintenanceLastDate)
            };
        }
        
        public override ConditionLocations SelectHeaderRowCommandLocation
            => ConditionLocations.ToolMaintenanceImporter_SelectHeaderRow;
        
        public override ConditionLocations HeaderChoiceChangeCommandLocation
            => ConditionLocations.ToolMaintenanceImporter_HeaderChoiceChange;
        
        public override ConditionLocations ImportExecuteLocation
            => ConditionLocations.ToolMaintenanceImporter_ImportExecute;

        public override string DisplayName { get; }

        protected override void ExecuteImport (DataTable table, int startingRow, NameId[] mappedColumns) {
            int toolIdCol = FindMappedColumn((int)MaintenanceImportFields.ToolID, mappedColumns);
            int dueDateCol = FindMappedColumn((int)MaintenanceImportFields.DueDate, mappedColumns);
            int maintDateCol = FindMappedColumn((int)MaintenanceImportFields.LastMaintenanceDate, mappedColumns);

            // An unmapped field gives a negative index. A mapping with only ToolID would change
            // nothing, so at least one of the two date columns must be mapped.
            if (dueDateCol < 0 && maintDateCol < 0) {
                throw new ToolControlException(
                    new ConditionInfo(
                        ConditionCodes.InvalidParameter,
                        ImportExecuteLocation,
                        "Import/Update must include at least one maintenance date column"));
            }

            // Rows above startingRow are left out, and each remaining row is processed in table
            // order.
            var rows = new List<DataRow>();
            for (int i = startingRow; i < table.Rows.Count; ++i) {
                rows.Add(table.Rows[i]);
            }

            //Load all existing maintenance records
            List<WcfToolMaintenance> allMaintenances;
            using (var connection = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                connection.Open();
                // All records of this maintenance type are loaded in one query, so each row's
                // lookup runs in memory instead of making a database call per row.
                allMaintenances = new WcfToolMaintenanceGetter(connection).FilterByMaintenanceType(mMaintType.Id);
            }

            var loadedMts = new List<WcfToolMaintenance>();
            foreach (DataRow row in rows) {
                try {
                    //First load and check basic parameters that are required
                    int toolId = GetRequiredIntField(
                        row, toolIdCol, FieldTypes.ToolID, ImportExecuteLocation);
                    // Duplicates are found by comparing against the records already accepted in
                    // this run. A ToolID on a second row fails there, even if the first row was
                    // valid.
                    if (loadedMts.Any(tm => tm.ToolId == toolId)) {
                        throw new ToolControlValidationException(ImportExecuteLocation, 
                            new List<ValidationError> {
                                new ValidationError(
                                    toolId,
                                    ValidationErrorTypes.Duplicate,
                                    FieldTypes.ToolID,
                                    string.Empty,
                                    "Duplicate ToolID values are not allowed.")
                            });
                    }

                    // The import never creates maintenance records. A tool with no record of this
                    // type fails the row.
                    var importMt = allMaintenances.FirstOrDefault(tm => tm.ToolId == toolId);
                    if (importMt == null) {
                        throw new ToolControlValidationException(ImportExecuteLocation, 
                            new List<ValidationError> {
                                new ValidationError(
                                    toolId,
                                    ValidationErrorTypes.NotFound,
                                    FieldTypes.Unknown,
                                    string.Empty,
                                    $"ToolMaintenance of type {mMaintType.DisplayName} ({mMaintType.Id}) not found for ToolID {toolId}")
                            });
                    }

                    //If there are date updates, add them
                    if (dueDateCol >= 0) {
                        var dueDateUpdate = GetOptionalDateTimeField(
                            row, dueDateCol, FieldTypes.MaintenanceDueDate, ImportExecuteLocation);
                        // Only the date part is kept, so a cell holding a date with a time is
                        // stored as that day at midnight. When the helper returns null, the due
                        // date is set to null.
                        importMt.DueDate = dueDateUpdate?.Date;
                    }
                    if (maintDateCol >= 0) {
                        var maintDateUpdate = GetOptionalDateTimeField(
                            row, maintDateCol, FieldTypes.MaintenanceDate, ImportExecuteLocation);
                        // This follows the due-date rule: the time is dropped, and a null from the
                        // helper sets the last maintenance date to null.
                        importMt.DateLastMaintenance = maintDateUpdate?.Date;
                    }

                    // The record added here is the loaded instance itself, with the new dates
                    // already written onto it.
                    loadedMts.Add(importMt);
                } catch (ToolControlException ex) {
                    // add row # to summary details
                    ex.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})";
                    throw;
                }
            }

            IEnumerable<ToolChangeUpdateMassEditTarget> editTargets;
            using (var connection = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                connection.Open();
                var permissionChecker = new PermissionChecker(connection, this);
                var toolGetter = new WcfToolGetter(connection);

                // ToList at the end of this Select matters. Select is lazy, so without ToList the
                // tool lookups and permission checks would run after this connection has been
                // disposed.
                editTargets = loadedMts.Select(tm => {
                    var mEdit = new ToolMaintenanceMassEditUpdate(tm.ToolId);
                    mEdit.MaintenanceUpdates = new[] { tm };

                    // check current location permissions
                    int homeLocationId = toolGetter.GetByPrimaryKey(tm.ToolId) is { } tool
                        ? tool.HomeLocationID
                        : throw new ToolControlValidationException(ImportExecuteLocation,
                            new List<ValidationError> {
                                new ValidationError(
                                    tm.ToolId,
                                    ValidationErrorTypes.NotFound,
                                    FieldTypes.ToolID,
                                    tm.ToolId.ToString(),
                                    $"ToolID {tm.ToolId} not found")
                            });
                    // A tool whose home location the employee may not act on stops the whole
                    // batch, since this runs before any update is built.
                    permissionChecker.CheckLocation(homeLocationId,
                        tm.ToolId, mInfo.CurrentEmployee.Id, ImportExecuteLocation);

                    return new ToolChangeUpdateMassEditTarget(mEdit, homeLocationId);
                }).ToList();
            }

            var editRequest = new ToolChangeUpdateMassEditRequest(editTargets);
            var updateVM = new MassToolChangeUpdateVM(editRequest, mInfo,
                GUIStrings.MaintenanceUpdate,
                (mInfo as IDeviceInfoBase)?.DeviceLocation?.Id ?? -1);
            // The view model is launched first and then executed immediately, so the updates are
            // applied without further input after launch.
            updateVM.Launch();
            updateVM.Execute();
        }
    }
}
