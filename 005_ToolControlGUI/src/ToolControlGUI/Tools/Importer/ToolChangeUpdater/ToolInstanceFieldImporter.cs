/*
 * Updates customer id and serial number for tools named directly by ToolID in the sheet. It fills
 * the hooks of AbstractToolFieldImporter: the ToolID column is located, nothing is prepared before
 * the loop, and each row's tool is loaded by primary key. No location is chosen up front and the
 * warning lines are fixed in the constructor, whereas the manifest importer sets them after a
 * device is picked.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControl.Database.Getters;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    class ToolInstanceFieldImporter : AbstractToolFieldImporter
    {
        /// <summary>
        /// Index of the mapped ToolID column, set by SpecificGetColumnIndexes before any row is
        /// read.
        /// </summary>
        int toolIdColumn;

        public ToolInstanceFieldImporter(IDisplayManagerInfo info) : base(info, GUIStrings.ToolFieldUpdater)
        {
            WarningMessageLines = new List<string>
            {
                GUIStrings.ToolFieldInstanceImporterWarning,
                GUIStrings.ImportUpdaterWarning,
            };
            WarningContinueLines = new List<string>
            {
                GUIStrings.ToolFieldUpdater,
            };
        }
        
        /// <summary>
        /// No location is chosen before the import; each changed tool's home location is checked by
        /// PermissionChecker during ExecuteImport.
        /// </summary>
        protected override int? GetPermissionLocationId()
        {
            return null;
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>
            {
                new NameId((int)ToolInstanceFieldUpdaterImportMappableFields.ToolId, GUIStrings.ToolID),
                new NameId((int)ToolInstanceFieldUpdaterImportMappableFields.CustomerId, GUIStrings.CustomerId),
                new NameId((int)ToolInstanceFieldUpdaterImportMappableFields.SerialNumber, GUIStrings.SerialNumber),
            };
        }

        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.ToolFieldInstanceImporterSelectHeaderRowCommandError;
        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.ToolFieldInstanceImporterHeaderChoiceChangeError;
        public override ConditionLocations ImportExecuteLocation => ConditionLocations.ToolFieldInstanceImporterExecuteError;
        protected override void SpecificGetColumnIndexes(NameId[] mappedColumns)
        {
            toolIdColumn = FindMappedColumn((int)ToolInstanceFieldUpdaterImportMappableFields.ToolId, mappedColumns);
        }

        /// <summary>
        /// Taken from the same enum used in PreLaunchProcessingAndProvideFields, so
        /// FindMappedColumn finds the columns the user mapped to these fields.
        /// </summary>
        protected override int CustomerIdFieldId { get; } = (int)ToolInstanceFieldUpdaterImportMappableFields.CustomerId;
        protected override int SerialNumberFieldId { get; } = (int)ToolInstanceFieldUpdaterImportMappableFields.SerialNumber;

        /// <summary>
        /// Tools are fetched one by one by primary key, so nothing needs loading ahead.
        /// </summary>
        protected override void SpecificPreLoopPrep(DbConnection dbConnection)
        {
        }
        
        protected override WcfTool SpecificGetToolToUpdate(DataRow r, WcfToolGetter toolGetter)
        {
            int toolId = GetRequiredIntField(r, toolIdColumn, FieldTypes.ToolID, ImportExecuteLocation);
            
            var tool = toolGetter.GetByPrimaryKey(toolId);

            // An unknown ToolID stops the whole import with a NotFound error rather than skipping
            // the row; the base class adds the row number.
            if (tool is null)
            {
                throw new ToolControlValidationException(ImportExecuteLocation,
                    new List<ValidationError>
                    {
                        new ValidationError(toolId,
                            ValidationErrorTypes.NotFound,
                            FieldTypes.ToolID,
                            toolId.ToString(),
                            string.Format("ToolID {0} not found", toolId))
                    });
            }
            
            return tool;
        }
    }
}
