/*
 * Saves one user-defined field, either locally through a UserDefinedFieldUpdater or through the
 * service's batch call, and then announces its ID.
 */
using Common.EventAggregator;
using GuiShared.Events;
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class UserDefinedFieldGuiUpdater : AbstractGuiUpdater
    {
        WcfUserDefinedField mUpdate;
        public override ToolControlSystem.Enums.ConditionLocations ConditionLocation { get; } = ToolControlSystem.Enums.ConditionLocations.UserDefinedField;
        public UserDefinedFieldGuiUpdater(WcfUserDefinedField update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new UserDefinedFieldUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<UserDefinedFieldUpdateEvent>().Publish(mUpdate.ID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The service call takes a list, so the field is sent as a one-item list and the first
            // result is kept; an empty result leaves mUpdate null.
            mUpdate = info.ServiceInterface.UserDefinedFieldUpdates(new List<WcfUserDefinedField> { mUpdate }).FirstOrDefault();
        }
    }
}
