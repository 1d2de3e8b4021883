/*
 * Imports master tool signature constants and default tolerances from a spreadsheet table, keyed
 * by part number. Each row from the chosen start row is matched to a stock consumable default
 * tool. That tool's default master tool gets an update holding new master tool data and, when the
 * tolerance parses as an integer, the master tool with its tolerance changed. Unknown part numbers
 * are collected and skipped. A failing row is tagged with its row number and rethrown, which ends
 * the import before anything is sent. Otherwise all updates go to the service in one
 * MasterToolGuiUpdater, and the user is told how many rows were skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ToolControl.Database.Getters;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.Shared.Importers;

namespace ToolControlGUI.Tools.Pockets
{
    class PocketSignatureConstantsImporter : AbstractImporter
    {
        public PocketSignatureConstantsImporter(IDisplayManagerInfo info) : base(info)
        {

        }

        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.Tools_Pockets__PocketSignatureConstants_ImportSelectHeaderRowCommand;

        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.Tools_Pockets__PocketSignatureConstants_ImportHeaderChoiceChangeCommand;

        public override ConditionLocations ImportExecuteLocation => ConditionLocations.Tools_Pockets__PocketSignatureConstants_ImportExecute;

        public override string DisplayName => GUIStrings.MasterTool + " (" + GUIStrings.Update + ")";

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions>()
            {
                Permissions.MasterTool_Update,
            };
        }

        /// <summary>
        /// Permission is checked at the root event-log location rather than at any device location.
        /// </summary>
        protected override int? GetPermissionLocationId()
        {
            return ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
        }

        /// <summary>
        /// The IDs here are the enum values below, and ExecuteImport passes the same values to
        /// FindMappedColumn to find the column the user picked for each field.
        /// </summary>
        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>()
            {
                new NameId((int)PocketSignatureConstantsImportMappableFields.DefaultPartNumber, "Default Part Number"),
                new NameId((int)PocketSignatureConstantsImportMappableFields.PocketSignatureConstants, "Constants"),
                new NameId((int)PocketSignatureConstantsImportMappableFields.Tolerance, "Default Tolerance"),
            };
        }

        private enum PocketSignatureConstantsImportMappableFields  //this enum must be kept in the same relative order as the fields in the presented list
        {
            /// <summary>
            /// Implicit values 0, 1 and 2 become the NameId IDs in the list above.
            /// </summary>
            DefaultPartNumber,
            PocketSignatureConstants,
            Tolerance,
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            //create list of rows to parse
            List<DataRow> rows = new List<DataRow>();
            // Rows before startingRow, such as header rows, are left out. If startingRow is at or
            // past Rows.Count, no rows are processed and an empty update list is still sent.
            for (int i = startingRow; i < table.Rows.Count; i++)
            {
                rows.Add(table.Rows[i]);
            }

            //find mapped column indices
            int partNumberColumnIndex = FindMappedColumn((int)PocketSignatureConstantsImportMappableFields.DefaultPartNumber, mappedColumns);
            int constantsColumnIndex = FindMappedColumn((int)PocketSignatureConstantsImportMappableFields.PocketSignatureConstants, mappedColumns);
            int toleranceColumnIndex = FindMappedColumn((int)PocketSignatureConstantsImportMappableFields.Tolerance, mappedColumns);

            //process rows
            List<string> notFoundPartNumbers = new List<string>();
            List<WcfMasterToolUpdate> updates = new List<WcfMasterToolUpdate>();
            // One connection serves every lookup in the import and is closed when the using block
            // ends, before the service call.
            using (var connection = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                WcfDefaultToolGetter defaultToolGetter = new WcfDefaultToolGetter(connection);
                WcfMasterToolGetter masterToolGetter = new WcfMasterToolGetter(connection, mInfo.UserDefinedFieldCache);
                
                foreach (DataRow row in rows)
                {
                    try
                    {
                        // A failure here, like any ToolControlException raised while handling the
                        // row, is caught below and annotated with the row number.
                        string partNumber = GetRequiredStringField(row, partNumberColumnIndex, FieldTypes.DefaultToolPartNumber, ConditionLocations.Tools_Pockets__PocketSignatureConstants_ImportGetPartNumber);
                        // Constants and tolerance are optional and come back as null when not
                        // supplied.
                        string constants = GetOptionalStringField(row, constantsColumnIndex, null);
                        string tolerance = GetOptionalStringField(row, toleranceColumnIndex, null);

                        // Only default tools with Stock_Consumable issue behavior match; a part
                        // number that exists only under another behavior counts as not found.
                        WcfDefaultTool defaultTool = defaultToolGetter.GetByPartNumberAndIssueBehavior(partNumber, IssueBehavior.Stock_Consumable);

                        if (defaultTool == null)
                        {
                            notFoundPartNumbers.Add(partNumber);
                            continue;
                        }

                        // The update targets the default tool's default master tool, not the
                        // default tool itself.
                        int masterToolId = defaultTool.MasterIdDefault;
                        WcfMasterTool masterTool = null;
                        // A blank, null or non-numeric tolerance fails TryParse, so MasterTool
                        // stays null in the update. For example, "5" loads the master tool and
                        // sets DefaultTolerance to 5.
                        if (int.TryParse(tolerance, out int toleranceInt))
                        {
                            masterTool = masterToolGetter.GetByPrimaryKey(masterToolId);
                            masterTool.DefaultTolerance = toleranceInt;
                        }

                        WcfMasterToolData masterToolData = null;
                        // When the constants column index is positive, data is built even for an
                        // empty cell, which gives null SignatureConstants.
                        if (constantsColumnIndex > 0)
                        {
                            masterToolData = new WcfMasterToolData()
                            { 
                                MasterToolId = masterToolId,
                                SignatureConstants = constants
                            };
                        }


                        // Each found row adds one update, so a part number repeated in the sheet
                        // yields repeated updates for the same master tool.
                        updates.Add(new WcfMasterToolUpdate(masterToolId)
                        {
                            MasterTool = masterTool,
                            MasterToolData = masterToolData
                        });

                    }
                    catch (ToolControlException e)
                    {
                        // IndexOf is zero-based, so adding one gives the row number the user sees;
                        // for example, the third table row is reported as row 3. A bare throw
                        // keeps the original stack.
                        e.Condition.Details += string.Format("({0}: {1})", GUIStrings.Row, table.Rows.IndexOf(row) + 1);
                        throw;
                    }
                }

                // Lists the skipped part numbers joined with commas, for example "A1, B2".
                Common.Log.Write(Common.Log.Type.ERROR, "Part Numbers not in system and ignored: " + string.Join(", ", notFoundPartNumbers));
            }

            //send updates to service
            new MasterToolGuiUpdater(updates, default(int?), mInfo.UserDefinedFieldCache).SendUpdateToService(mInfo);

            //inform user that some part numbers were ignored
            if (notFoundPartNumbers.Count > 0)
            {
                // Shows skipped rows over processed rows; for example, 2 unmatched out of 10 rows
                // gives "2/10".
                new MessageOverlayVM(string.Format("Ignoring part numbers not found in system. ({0} = {1}/{2})", GUIStrings.Count, notFoundPartNumbers.Count, rows.Count), mInfo).Launch();
            }
        }
    }
}
