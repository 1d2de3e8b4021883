/*
 * Carries one file transfer request either to the service, tagged with the device location id, or
 * to a local FileTransferRequestUpdater, and publishes the processed requests afterward. Execute
 * takes only the service path and returns null. The local updater is kept in mUpdater because
 * FireEvents reads its ProcessedUpdates, so GetUpdater must run before FireEvents or the event
 * cannot be built.
 */
using System.Linq;
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common.EventAggregator;

namespace GuiShared.GuiUpdaters
{
    public class FileTransferGuiRequester : AbstractGuiUpdater
    {
        private readonly int mDeviceLocationId;
        private FileTransferRequestUpdater mUpdater;
        public WcfFileTransferRequest Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiTransferFiles;

        public FileTransferGuiRequester(WcfFileTransferRequest update, int deviceLocationId)
            : base()
        {
            mDeviceLocationId = deviceLocationId;
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            mUpdater = new FileTransferRequestUpdater(Update);
            return mUpdater;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // ToArray takes a copy of ProcessedUpdates at publish time, so subscribers get a fixed
            // array rather than the updater's live collection.
            eventAggregator.GetEvent<Events.FileTransferRequestUpdateEvent>()
                .Publish(mUpdater.ProcessedUpdates.ToArray());
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The service's returned request replaces Update, so callers read the result from that
            // property once Execute returns.
            Update = info.ServiceInterface.DeviceFileTransferRequest(Update, mDeviceLocationId);
        }

        public override LogInfo Execute(IDisplayManagerBase info)
        {
            SendUpdateToService(info);
            return null;
        }
    }
}
