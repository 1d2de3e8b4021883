/*
 * Applies a batch of master tool updates locally through a MasterToolUpdater or through the
 * service. For a single update it can also push a new image file. The cached updater lets
 * FireEvents report the tool ids it affected. An Id of -1 on the first update marks a new master
 * tool, whose image must wait for the service to return its real id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common.EventAggregator;
using ToolControlSystem.Interfaces;
using GuiShared.FileManagement;

namespace GuiShared.GuiUpdaters
{
    public class MasterToolGuiUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// When this path is null or blank, no image push happens and Validate does not enforce a
        /// single update.
        /// </summary>
        private readonly string mNewImageFilePath;
        private readonly int? mDeviceDbLocationId;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// This field stays null until GetUpdater runs. FireEvents then publishes null for the
        /// affected tool ids.
        /// </summary>
        private MasterToolUpdater mCachedUpdater;
        public List<WcfMasterToolUpdate> UpdateList { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiMasterToolUpdate;

        public MasterToolGuiUpdater(List<WcfMasterToolUpdate> updateList, int? deviceDbLocationId, IUserDefinedFieldCacheProvider udfCache,
            string newImageFilePath = null)
            : base()
        {
            UpdateList = updateList;
            mDeviceDbLocationId = deviceDbLocationId;
            mNewImageFilePath = newImageFilePath;
            mUdfCache = udfCache;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            mCachedUpdater = new MasterToolUpdater(UpdateList, mDeviceDbLocationId, mUdfCache, false);
            return mCachedUpdater;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<Events.MasterToolUpdateEvent>()
                .Publish((UpdateList.Select(u => u.Id).ToList(), mCachedUpdater?.AffectedToolIds));
            eventAggregator.GetEvent<Events.MasterMaintenanceUpdateEvent>()
                .Publish(UpdateList.Where(u => u.MasterMaintenances != null).Select(u => u.Id).ToList());
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // A null or empty list sends nothing, because the image logic below indexes
            // UpdateList[0].
            if (UpdateList == null || UpdateList.Count == 0)
            {
                return;
            }
            var isNew = UpdateList[0].Id == -1;
            if (!isNew)
            {
                // An existing master tool already has a usable id, so its image is pushed before
                // the data update.
                if (!String.IsNullOrWhiteSpace(mNewImageFilePath))
                {
                    new ImagePusher(UpdateList[0].MasterTool, mNewImageFilePath, info).Push();
                }
            }
            // The reply replaces UpdateList, so after this line UpdateList[0] carries the id the
            // service assigned to a new tool.
            UpdateList = info.ServiceInterface.MasterToolsUpdate(UpdateList);
            if (isNew && !String.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                // Need to push this after the update to get a good master tool ID.
                info.ErrorHandlerFactory.Invoke(() =>
                {
                    new ImagePusher(UpdateList[0].MasterTool, mNewImageFilePath, info).Push();
                }, ConditionLocations.CourierUpdateFailure, HandlerType.DisplayOverlay);
            }
        }

        public override List<ValidationError> Validate(LogInfo logInfo)
        {
            var baseValidation = base.Validate(logInfo);
            // An image belongs to one master tool. Example: two updates plus an image path adds
            // one Inconsistency error, while two updates with no image pass.
            if (UpdateList.Count != 1 && !String.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                baseValidation.Add(new ValidationError(-1, ValidationErrorTypes.Inconsistency, FieldTypes.MasterTool,
                    null, "Update count must be 1 if updating image"));
            }
            return baseValidation;
        }
    }
}
