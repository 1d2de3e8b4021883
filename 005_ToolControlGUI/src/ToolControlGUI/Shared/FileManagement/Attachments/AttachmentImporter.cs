/*
 * Supplies the attachment-specific parts of the shared import process: the two fields the user
 * maps columns to, the required permission, and the per-row work. Each row from the starting row
 * on reads a required object id and file path, and throws a validation error if the file does not
 * exist. Otherwise it pushes the file to the service as an attachment of that object, under the
 * file's own name. Rows before a failing row have already been sent by the time the exception is
 * thrown.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using Common;
using GuiShared.FileManagement;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlSystem.Wcf.WcfAttachmentInfoTransferRequest;

namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    //  Attaches files in bulk: each row names an object (its id) and a file on this computer, sent to the service as
    //  an attachment of that object
    public class AttachmentImporter : AbstractImporter
    {
        /// <summary>
        /// Ids of the two mappable fields. ExecuteImport uses them to find the column the user
        /// mapped to each field.
        /// </summary>
        private const int OBJECT_ID_FIELD = 0;
        private const int FILE_FIELD = 1;

        private readonly ObjectTypes mObjectType;

        public AttachmentImporter(IDisplayManagerInfo info, ObjectTypes defaultObjectType)
            : base(info)
        {
            mObjectType = defaultObjectType;
        }

        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.ImportSelectHeaderRowError;
        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.ImportHeaderChoiceChangeError;
        public override ConditionLocations ImportExecuteLocation => ConditionLocations.ImportExecuteError;
        public override string DisplayName => GUIStrings.Attachments;

        /// <summary>
        /// No permission location id is supplied for this importer.
        /// </summary>
        protected override int? GetPermissionLocationId()
        {
            return null;
        }

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            // Requires the edit permission of the importer's object type, taken from
            // AttachmentsVM. A type with no edit permission throws NotSupportedException there.
            return new List<Permissions> { AttachmentsVM.GetEditPermission(mObjectType) };
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>
            {
                new NameId(OBJECT_ID_FIELD, GUIStrings.ObjectId),
                new NameId(FILE_FIELD, GUIStrings.AttachmentFile),
            };
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            int idColumn = FindMappedColumn(OBJECT_ID_FIELD, mappedColumns);
            int fileColumn = FindMappedColumn(FILE_FIELD, mappedColumns);
            // Rows before startingRow are skipped. Each later row is sent as soon as it is read,
            // not collected into a batch.
            for (int i = startingRow; i < table.Rows.Count; i++)
            {
                int objectId = GetRequiredIntField(table.Rows[i], idColumn, FieldTypes.ObjectId, ImportExecuteLocation);
                string filePath = GetRequiredStringField(table.Rows[i], fileColumn, FieldTypes.Path, ImportExecuteLocation);
                // The validation error carries the object id and the path, so the reported error
                // points at the row that failed.
                if (!File.Exists(filePath))
                {
                    throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>
                    {
                        new ValidationError(objectId, ValidationErrorTypes.InvalidData, FieldTypes.Path, filePath, $"{filePath} does not exist")
                    });
                }
                Log.Write($"{DisplayName}: attaching {filePath} to {mObjectType} {objectId}");
                // The attachment is named by the file name alone; for example, C:\data\manual.pdf
                // is stored as manual.pdf.
                new BaseFilePusher(new WcfAttachmentInfoTransferRequest(mObjectType, objectId, Path.GetFileName(filePath)), filePath, mInfo).Push();
            }
        }
    }
}
