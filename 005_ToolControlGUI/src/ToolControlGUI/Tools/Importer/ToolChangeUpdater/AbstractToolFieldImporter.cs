/*
 * Reads rows of a mapped spreadsheet, finds the existing tool each row refers to, and collects
 * every changed customer id or serial number into one mass-edit request. Subclasses plug in
 * through three hooks, which ExecuteImport calls in a fixed order: column lookup first, then one
 * preparation step on the open connection, then a per-row tool lookup. Each changed row is
 * validated field by field and permission-checked at the tool's home location. The first error
 * stops the whole import and is tagged with its row number. The finished request goes to
 * MassToolChangeUpdateVM, which confirms and sends it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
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
using Enums = ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    abstract class AbstractToolFieldImporter : AbstractImporter
    {
        /// <summary>
        /// Field ids that FindMappedColumn looks for in the mapped columns to locate the
        /// customer-id and serial-number columns; each subclass returns the ids it offers for those
        /// two fields.
        /// </summary>
        protected abstract int CustomerIdFieldId { get; }
        protected abstract int SerialNumberFieldId { get; }
        /// <summary>
        /// SpecificGetColumnIndexes runs before any row is read and SpecificPreLoopPrep runs once
        /// with the open connection. SpecificGetToolToUpdate runs for each row, and returning null
        /// from it skips that row.
        /// </summary>
        protected abstract void SpecificGetColumnIndexes(NameId[] mappedColumns);
        protected abstract void SpecificPreLoopPrep(DbConnection dbConnection);
        protected abstract WcfTool SpecificGetToolToUpdate(DataRow r, WcfToolGetter toolGetter);

        protected AbstractToolFieldImporter(IDisplayManagerInfo info, string displayName) : base(info)
        {
            DisplayName = displayName;
        }

        public override string DisplayName { get; }
        
        /// <summary>
        /// Edit_Tool is the only importer-specific permission; PermissionChecker later tests every
        /// permission from GetRequiredPermissions at each changed tool's home location.
        /// </summary>
        protected override List<Enums.Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Enums.Permissions>
            {
                Enums.Permissions.Edit_Tool,
            };
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            // Runs first so a subclass can throw for its own missing required columns before the
            // optional update columns are checked.
            SpecificGetColumnIndexes(mappedColumns);

            // Get DB Index values
            int customerIdColumnIndex = FindMappedColumn(CustomerIdFieldId, mappedColumns);
            int serialNumberColumnIndex = FindMappedColumn(SerialNumberFieldId, mappedColumns);

            // Error checking
            if (customerIdColumnIndex < 0 && serialNumberColumnIndex < 0)
            {
                throw new ToolControlException(
                    new ConditionInfo(ConditionCodes.Conflict, ImportExecuteLocation, "Import/Update must include at least one instance field column"));
            }

            // Rows from startingRow to the end are copied; if startingRow is at or past the row
            // count the list is empty and an empty request still reaches the mass-update view.
            var rows = new List<DataRow>();
            for (int rowIndex = startingRow; rowIndex < table.Rows.Count; rowIndex++)
            {
                rows.Add(table.Rows[rowIndex]);
            }

            // Create List for MassEditRequest
            var massEditTargetList = new List<ToolChangeUpdateMassEditTarget>();

            // All database reads happen inside this block; the connection is disposed before the
            // mass-update view runs.
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                var toolGetter = new WcfToolGetter(dbConnection);

                // One checker serves the whole import, so its cache of already-approved home
                // locations spans all rows.
                var permissionChecker = new PermissionChecker(dbConnection, this);

                SpecificPreLoopPrep(dbConnection);

                foreach (var r in rows)
                {
                    try
                    {
                        // Get ToolID..used as Primary Key for tool to be updated
                        var previousTool = SpecificGetToolToUpdate(r, toolGetter);
                        // A null tool means the subclass chose to skip this row.
                        if (previousTool is null) continue;

                        int toolId = previousTool.ID;

                        // Initial values for update
                        var currentUpdate = new ToolInstanceFieldMassEditUpdate(previousTool);
                        bool isChanged = false;

                        // Perform checks in order applying them to the values supplied
                        ValidationError error = null;

                        // Customer id is checked before serial number, so a customer-id validation
                        // failure is the one reported when both fail.
                        CheckForChange(columnIdx: customerIdColumnIndex,
                            previousValue: previousTool.CustomerID,
                            updateAdder: x => currentUpdate.CustomerIdUpdate = x,
                            validator: x => WcfToolValidator.ValidateCustomerId(toolId, x, previousTool.DeviceLocationID, dbConnection, false, ref error));

                        CheckForChange(columnIdx: serialNumberColumnIndex,
                            previousValue: previousTool.SerialNumber,
                            updateAdder: x => currentUpdate.SerialNumberUpdate = x,
                            validator: x => WcfToolValidator.ValidateSerialNumber(toolId, x, ref error));

                        // Add to target list if a change is detected
                        if (isChanged)
                        {
                            int homeLocationId = currentUpdate.PreviousTool.HomeLocationID;
                            permissionChecker.CheckLocation(homeLocationId, toolId, mInfo.CurrentEmployee.Id, ImportExecuteLocation);
                            massEditTargetList.Add(new ToolChangeUpdateMassEditTarget(currentUpdate, homeLocationId, -1));
                        }

                        // Local function capturing r, currentUpdate, error and isChanged; C# lets
                        // the calls above use it before its declaration.
                        void CheckForChange(int columnIdx, string previousValue, Action<ToolInstanceFieldMassEditUpdate.FieldUpdate<string>> updateAdder,
                            Func<string, bool> validator = null)
                        {
                            // A negative index means this column is not mapped, so the field is
                            // left unchanged.
                            if (columnIdx < 0) return;

                            var changedValue = GetOptionalStringField(r, columnIdx);

                            if (changedValue != previousValue)
                            {
                                // The row is rejected only when the validator returns false and
                                // has also filled error through its ref parameter; the validator
                                // itself is optional.
                                if (validator != null && !validator(changedValue) && error != null)
                                {
                                    throw new ToolControlValidationException(ConditionLocations.ToolFieldImporterCheckForChangeError, new List<ValidationError> { error });
                                }

                                updateAdder(new ToolInstanceFieldMassEditUpdate.FieldUpdate<string>(changedValue));
                                isChanged = true;
                            }
                        }
                    }
                    catch (ToolControlException tce)
                    {
                        // IndexOf gives the zero-based position in the whole table, so a row at
                        // index 4 is reported as Row: 5; the text is appended without a separator
                        // and the exception is rethrown, stopping the import at the first bad row.
                        tce.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(r) + 1})";
                        throw;
                    }
                }
            }

            var editRequest = new ToolChangeUpdateMassEditRequest(massEditTargetList);
            // The local device id falls back to -1 when mInfo is not an IDeviceInfoBase or has no
            // device location.
            var massUpdateVm = new MassToolChangeUpdateVM(editRequest, mInfo, DisplayName,
                (mInfo as IDeviceInfoBase)?.DeviceLocation?.Id ?? -1);
            // All targets go in one request built after the connection is closed; the view is
            // launched before Execute runs it.
            massUpdateVm.Launch();
            massUpdateVm.Execute();
        }
    }
}
