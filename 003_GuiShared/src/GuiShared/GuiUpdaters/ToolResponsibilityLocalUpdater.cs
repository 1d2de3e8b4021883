/*
 * Applies a tool responsibility change to the local database only, with the shared logic in
 * AbstractToolResponsibilityGuiUpdater. Afterwards it announces the changed tools and any affected
 * child tools.
 */
using GuiShared.Events;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using Common.EventAggregator;
using Enums = ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class ToolResponsibilityLocalUpdater : AbstractToolResponsibilityGuiUpdater
    {
        public override Enums.ConditionLocations ConditionLocation { get; } = Enums.ConditionLocations.ToolResponsibilityGui;
        public ToolResponsibilityLocalUpdater(WcfToolResponsibilityUpdate update, int targetDeviceLocationId, IUserDefinedFieldCacheProvider udfCache) : base(update, targetDeviceLocationId, udfCache, true)
        {
        }

        /// <summary>
        /// Left empty, so the service step finishes without doing anything.
        /// </summary>
        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {

        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdate.ToolIds); //Find and inform anyone watching

            // mUpdateManager may still be null here; in that case, or when the list is empty, no
            // second event is sent.
            var affectedChildToolIds = mUpdateManager?.GetAffectedChildToolIds();
            if (affectedChildToolIds?.Count > 0)
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(affectedChildToolIds);
            // Publishes false on ServiceConnectionPulseEvent each time the events are fired.
            eventAggregator.GetEvent<ServiceConnectionPulseEvent>().Publish(false);
        }

        public override LogInfo Execute(IDisplayManagerBase info)
        {
            ValidateUpdate(info);
            // Unlike the master-tool updater, this reads CurrentEmployee.Id directly, so a current
            // employee is required.
            LogInfo retVal = new LogInfo(info.DbConnectionString, info.CurrentEmployee.Id, System.DateTime.UtcNow);
            // Event logs are saved only when the update is a release.
            ManageUpdate(retVal, info.EventManager, mUpdate.IsReleasing);
            return retVal;
        }
    }
}
