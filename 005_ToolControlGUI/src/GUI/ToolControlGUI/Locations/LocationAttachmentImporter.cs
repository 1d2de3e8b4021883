/*
 * Supplies the attachment importer for locations. It keeps the base attachment import flow and
 * adds one required permission: the edit-info permission of the location type given at
 * construction. That type is fixed for each importer, so a different location type needs a new
 * instance.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common.EventAggregator.Events;
using Database;
using GuiShared.Events;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using static ToolControlSystem.Wcf.WcfAttachmentInfoTransferRequest;
using ToolControlGUI.Shared.Importers;

namespace ToolControlGUI.Locations
{
    class LocationAttachmentImporter : AttachmentImporter
    {
        /// <summary>
        /// Set once in the constructor and read only by the permission override below.
        /// </summary>
        private readonly LocationTypes mLocationType;

        public LocationAttachmentImporter(IDisplayManagerInfo info, ObjectTypes defaultObjectType, LocationTypes locationType)
            : base(info, defaultObjectType)
        {
            mLocationType = locationType;
        }

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions> { mLocationType.GetCanEditInfoPermission() };
        }
    }
}
