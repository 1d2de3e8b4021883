/*
 * Imports employees from a spreadsheet table into the current home location. It offers eight
 * mappable columns, turns each data row from the chosen start row into an employee update, and
 * sends them all in one batch. The user needs Modify permission at the home location.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GuiShared;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
    public class EmployeeImporter : AbstractImporter
    {
        /// <summary>
        /// Every imported employee gets this home location, and permissions are checked against it
        /// too.
        /// </summary>
        private readonly int mHomeLocationId;

        public override ConditionLocations SelectHeaderRowCommandLocation { get; } = ConditionLocations.EmployeeImporter_SelectHeaderRow;

        public override ConditionLocations HeaderChoiceChangeCommandLocation { get; } = ConditionLocations.EmployeeImporter_HeaderChoiceChange;

        public override ConditionLocations ImportExecuteLocation { get; } = ConditionLocations.EmployeeImporter_ImportRun;

        public override string DisplayName { get; } = GUIStrings.Employee;

        public EmployeeImporter(IDisplayManagerInfo info, int homeLocationId)
            : base(info)
        {
            mHomeLocationId = homeLocationId;
        }

        protected override int? GetPermissionLocationId()
        {
            return mHomeLocationId;
        }

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            // Added to whatever permissions the base importer already requires.
            return new List<Permissions>() { Permissions.Modify };
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            // Each entry pairs an enum value, used as the column key, with the label the user sees
            // when mapping spreadsheet columns.
            return new List<NameId>
            {
                new NameId((int)EmployeeImportMappableFields.LastName, GUIStrings.LastName),
                new NameId((int)EmployeeImportMappableFields.FirstName, GUIStrings.FirstName),
                new NameId((int)EmployeeImportMappableFields.MInitial, GUIStrings.MInitial),
                new NameId((int)EmployeeImportMappableFields.Title, GUIStrings.Title),
                new NameId((int)EmployeeImportMappableFields.CustomerId, GUIStrings.CustomerId),
                new NameId((int)EmployeeImportMappableFields.UserName, GUIStrings.UserName),
                new NameId((int)EmployeeImportMappableFields.Email, GUIStrings.Email),
                new NameId((int)EmployeeImportMappableFields.Badge, GUIStrings.Badge),
            };
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            // Rows before startingRow are skipped; for a 5-row table with startingRow 1, rows 1 to
            // 4 are imported.
            var rows = new List<DataRow>();
            for (var rowOn = startingRow; rowOn < table.Rows.Count; rowOn++)
            {
                rows.Add(table.Rows[rowOn]);
            }

            var wcfEmployees = new List<WcfEmployeeUpdate>();
            foreach (var row in rows)
            {
                // All rows are converted before anything is sent, so one bad row stops the whole
                // import and nothing is written.
                try
                {
                    wcfEmployees.Add(new WcfEmployeeUpdate
                    {
                        Employee = new WcfEmployee
                        {
                            HomeLocationId = mHomeLocationId,
                            Badge = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.Badge),
                            CustomerId = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.CustomerId),
                            Email = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.Email),
                            FirstName = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.FirstName),
                            LastName = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.LastName),
                            MiddleInitial = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.MInitial),
                            Title = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.Title),
                            UserName = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.UserName),
                        },
                    });
                }
                catch (ToolControlException e)
                {
                    // IndexOf is zero-based, so the table row at index 3 is reported as row 4; the
                    // exception is then rethrown with the row added to its details.
                    e.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})";
                    throw;
                }
            }

            // Only GUI types that support spreadsheet import may send the batch; others fail with
            // a condition naming the GUI type.
            if (!mInfo.GuiType.SupportsEmployeeSpreadsheetImport())
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.EmployeeImporterNotSupported, ConditionLocations.EmployeeImporterGuiCheck, mInfo.GuiType.ToString()));
            }

            // The whole list is sent as one update.
            new GuiShared.GuiUpdaters.EmployeeGuiUpdates(wcfEmployees).Execute(mInfo);
        }

        private string GetOptionalStringField(DataRow row, NameId[] mappedColumns, EmployeeImportMappableFields field, string defaultValue = null)
        {
            // Turns the local enum into the int key the base class matches against the mapped
            // columns.
            return base.GetOptionalStringField(row, mappedColumns, (int)field, defaultValue);
        }

        /// <summary>
        /// Values are implicit, 0 to 7 in this order, and are the ids stored in the mapped columns,
        /// so reordering changes which column feeds which field.
        /// </summary>
        private enum EmployeeImportMappableFields
        {
            LastName,
            FirstName,
            MInitial,
            Title,
            CustomerId,
            UserName,
            Email,
            Badge,
        }
    }
}
