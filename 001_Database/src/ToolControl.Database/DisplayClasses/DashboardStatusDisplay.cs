/*
 * Holds one row of dashboard status counts: issued tools, users holding them, alerts, devices and
 * items managed out of box. Hot-link behaviour comes from HotLinkListProviderBase, which receives
 * the row's id, name and target type.
 */
using ToolControlSystem.Enums;

namespace ToolControl.Database.DisplayClasses
{
    public class DashboardStatusDisplay : HotLinkListProviderBase
    {
        /// <summary>
        /// The id is passed to the base twice, as the object id and as the home id. Any GoTo option
        /// built from it therefore carries the same number in both places.
        /// </summary>
        public DashboardStatusDisplay(int id, string name, int issued, int users, int alerts, bool deviceHasManagedOutStatus,
            int managedOutOfBoxCount, int deviceCount, HotLinkTargetTypes type) : base(type,
            id, name, id)
        {
            IssuedCount = issued;
            AlertCount = alerts;
            IssuedUsersCount = users;
            ManagedOutOfBoxCount = managedOutOfBoxCount;
            DeviceHasManagedOutStatus = deviceHasManagedOutStatus;
            IssuedFromDevicesCount = deviceCount;
        }

        public int IssuedCount { get; }
        public int AlertCount { get; }
        public int IssuedUsersCount { get; }
        public int IssuedFromDevicesCount { get; }
        public int ManagedOutOfBoxCount { get; }
        public bool DeviceHasManagedOutStatus { get; }
    }
}
