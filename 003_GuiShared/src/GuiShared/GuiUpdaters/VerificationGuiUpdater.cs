/*
 * Saves a verification, locally or through the service, and uploads an optional new image with an
 * ImagePusher. The order of the upload depends on whether the verification already exists.
 */
using Common;
using Common.EventAggregator;
using GuiShared.Events;
using GuiShared.FileManagement;
using System;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using Enums = ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class VerificationGuiUpdater : AbstractGuiUpdater
    {
        private readonly string mNewImageFilePath;

        public WcfVerificationUpdate Update { get; private set; }

        public override Enums.ConditionLocations ConditionLocation { get; } = Enums.ConditionLocations.VerificationGui;

        public VerificationGuiUpdater(WcfVerificationUpdate update, string newImageFilePath = null)
        {
            Update = update;
            mNewImageFilePath = newImageFilePath;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new VerificationUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<VerificationUpdateEvent>().Publish(Update.Verification.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // An Id of -1 marks a verification that the service has not created yet.
            bool isAdd = Update.Verification.Id == -1;
            // An existing verification already has its identity, so its image is pushed before the
            // record update.
            if (!isAdd && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                new ImagePusher(Update.Verification, mNewImageFilePath, info).Push();
            }
            // The returned Update replaces the local one, so a new verification now carries the
            // service's identity for the image push below.
            Update = info.ServiceInterface.VerificationUpdate(Update);
            if (isAdd)
            {
                if (!string.IsNullOrWhiteSpace(mNewImageFilePath))
                {
                    // For a new record, the image push runs through info.ErrorHandlerFactory with
                    // the VerificationCreate location and DisplayOverlay.
                    info.ErrorHandlerFactory(() => new ImagePusher(Update.Verification, mNewImageFilePath, info).Push(), Enums.ConditionLocations.VerificationCreate, HandlerType.DisplayOverlay);
                }
            }
        }
    }
}
