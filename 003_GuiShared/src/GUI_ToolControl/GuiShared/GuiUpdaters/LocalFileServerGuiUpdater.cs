/*
 * Applies one local file server change either locally through a LocalFileServerUpdater or through
 * the service. It then publishes the server's id with LocalFileServerUpdatedEvent. The service's
 * reply replaces Update, so both callers and FireEvents read the returned object after a service
 * call.
 */
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common.EventAggregator;

namespace GuiShared.GuiUpdaters
{
    public class LocalFileServerGuiUpdater : AbstractGuiUpdater
    {
        public WcfLocalFileServer Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocalFileServerUpdateGui;

        public LocalFileServerGuiUpdater(WcfLocalFileServer update)
            : base()
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new LocalFileServerUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Subscribers receive only the server's id, not the changed server object.
            eventAggregator.GetEvent<Events.LocalFileServerUpdatedEvent>().Publish(Update.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Update = info.ServiceInterface.LocalFileServerUpdate(Update);
        }
    }
}
