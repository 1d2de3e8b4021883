/*
 * Applies one location change locally through a LocationUpdater or through the service. One case
 * is intercepted: a change that came from the device and would deactivate the device's own
 * location becomes a shutdown request instead. The updater is kept in mUpdater so FireEvents can
 * also announce the tools it touched.
 */
using ToolControl.Database.UpdateManagers;
using ToolControl.Database.ChangeLogging;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common;
using Common.EventAggregator;
using ToolControlSystem.Interfaces;

namespace GuiShared.GuiUpdaters
{
    public class LocationGuiUpdater : AbstractGuiUpdater
    {
        private readonly bool mIsCalledFromDevice;
        private readonly int mMatchingDeviceLocationId;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        private LocationUpdater mUpdater;
        public WcfLocationUpdate Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UiLocationUpdate;

        /// <summary>
        /// With the default of -2, a location id of -2 is the only thing that could trigger the
        /// shutdown reroute in ManageUpdate.
        /// </summary>
        public LocationGuiUpdater(WcfLocationUpdate update, bool isCalledFromDevice, IUserDefinedFieldCacheProvider udfCache, int matchingDeviceLocationId = -2 /* an invalid id that will never match */)
            : base()
        {
            mIsCalledFromDevice = isCalledFromDevice;
            Update = update;
            mMatchingDeviceLocationId = matchingDeviceLocationId;
            mUdfCache = udfCache;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            mUpdater = new LocationUpdater(Update, false, mUdfCache, mIsCalledFromDevice);
            return mUpdater;
        }

        public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
        {
            // The null-conditional yields null when Location is null, and null never equals the
            // int id. The && therefore stops before Location.Deactivated is read on a null
            // Location. Example: device call, Location.Id 7, matching id 7, Deactivated true gives
            // a shutdown request.
            if (mIsCalledFromDevice && Update.Location?.Id == mMatchingDeviceLocationId && Update.Location.Deactivated) {
                Log.Write("Rerouting location update that would have deactivated this device");
                // On this branch base.ManageUpdate is skipped, so the update is neither applied
                // nor followed by events. Only the shutdown request goes out.
                eventAggregator.GetEvent<Events.ShutdownRequestEvent>()
                    .Publish(new ShutdownRequestInfo(ShutdownTypes.LocationDeactivated, nameof(LocationGuiUpdater), false));
            } else {
                base.ManageUpdate(logInfo, eventAggregator, saveEventLogs);
            }
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<Events.LocationUpdateEvent>().Publish(Update.Location.Id);
            // mUpdater stays null unless GetUpdater ran, and an empty UpdatedToolIds list is not
            // worth announcing. In either case only the location event goes out.
            if (mUpdater != null && mUpdater.UpdatedToolIds.Count != 0) {
                eventAggregator.GetEvent<Events.ToolUpdateEvent>().Publish(mUpdater.UpdatedToolIds);
            }
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Update = info.ServiceInterface.LocationUpdate(Update);
        }
    }
}
