/*
 * Applies one WcfToolUpdate to the local database through a ToolUpdater and publishes events for
 * the tools it touches. The instance FireEvents delegates to a public static overload, so the same
 * events can be raised for any WcfToolUpdate without building an updater. Sending the update to
 * the service is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using Common.EventAggregator;
using GuiShared.Events;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Interfaces;
using Enums = ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class ToolGuiUpdater : AbstractGuiUpdater
    {
        public WcfToolUpdate Update { get; private set; }

        public override Enums.ConditionLocations ConditionLocation { get; } = Enums.ConditionLocations.ToolsGui;
        private IUserDefinedFieldCacheProvider mUdfCache;

        public ToolGuiUpdater(WcfToolUpdate update, IUserDefinedFieldCacheProvider udfCache)
        {
            mUdfCache = udfCache;
            Update = update;
        }

        /// <summary>
        /// A new ToolUpdater is built on each call from the current Update and the field cache.
        /// </summary>
        protected override IDbUpdateManager GetUpdater()
        {
            return new ToolUpdater(Update, mUdfCache);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            FireEvents(eventAggregator, Update);
        }

        public static void FireEvents(IEventAggregator eventAggregator, WcfToolUpdate update)
        {
            //inform slaves
            if (update.KitTools != null)
            {
                // Every kit tool must carry a ChildId, because .Value is read; e.g. children 5 and
                // 7 of tool 3 publish [5, 7, 3] in a single event.
                List<int> affectedTools = update.KitTools.Select(kt => kt.ChildId.Value).ToList();
                affectedTools.Add(update.ToolID);
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(affectedTools); //Find and inform anyone watching about all kit tools changes
            }
            else
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(new List<int> { update.ToolID });

            //inform masters
            if (update.Tool != null)
                eventAggregator.GetEvent<MasterToolUpdateEvent>().Publish((new List<int> { update.Tool.MasterToolID }, null));

            //inform maintenance records
            if (update.ToolMaintenances != null)
                eventAggregator.GetEvent<ToolMaintenanceUpdateEvent>().Publish(update.ToolID);
        }

        /// <summary>
        /// Throws, so this updater works only as a local database update.
        /// </summary>
        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new NotSupportedException();
        }
    }
}
