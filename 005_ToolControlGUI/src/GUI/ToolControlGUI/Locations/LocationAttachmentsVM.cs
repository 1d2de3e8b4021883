/*
 * Runs the attachments editor for locations, which needs the current location type because the
 * edit permission and the importer's required permission both come from it. The type is stored
 * when a new item is created through the typed CreateNew or when the tree selection changes. The
 * import launcher then hands that type to a LocationAttachmentImporter.
 */
using System.Data.Common;
using System.Windows;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlSystem.Wcf.WcfAttachmentInfoTransferRequest;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Locations
{
    public class LocationAttachmentsVM : AttachmentsVM, ILocationChildEditor
    {
        public override Permissions EditPermission => mLocationType.GetCanEditInfoPermission();

        #region Fields

        /// <summary>
        /// Stays Unknown until CreateNew or SelectedObjectChanged supplies a type; EditPermission
        /// is derived from it on every read.
        /// </summary>
        private LocationTypes mLocationType = LocationTypes.Unknown;

        #endregion Fields

        #region Constructor

        public LocationAttachmentsVM(IDisplayManagerInfo info) : base(info, ObjectTypes.Location) { }
        #endregion Constructor

        protected override void ImporterLauncher(ObjectTypes objectType, bool[] permissions)
        {
            (new LocationAttachmentImporter(mInfo, objectType, mLocationType)).StartImportProcessWithPermissionsCheck(permissions);
        }

        #region ILocationChildEditor

        public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
        {
            mLocationType = type;
            // Calls the base implementation directly, because this class's own untyped override
            // throws. The type is stored first so EditPermission already reflects it while the
            // base runs.
            base.CreateNew(homeLocationId, permissions);
        }

        public override void CreateNew(int locationId, bool[] permissions)
        {
            // Blocks the untyped path so a new attachment list cannot start without a location
            // type.
            throw new System.NotSupportedException("Location Type is required");
        }

        public void SelectedObjectChanged(LocationTreeDisplay selectedObject)
        {
            // A null selection resets the type to Unknown.
            mLocationType = selectedObject?.LocationType ?? LocationTypes.Unknown;
        }
        #endregion ILocationChildEditor
    }
}
