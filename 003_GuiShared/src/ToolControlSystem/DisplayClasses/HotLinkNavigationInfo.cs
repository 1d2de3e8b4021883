/*
 * Holds, unchangeable after construction, where a hot link points: target type and id, a display
 * name, and extra ids and a forensics filter for targets that need them; LogInfo renders it all
 * for the log.
 */
using ToolControlSystem.Enums;

namespace ToolControlSystem.DisplayClasses
{
    //  Where a hot link goes: the target screen and the object (with the forensics filter for event log targets)
    public class HotLinkNavigationInfo
    {
        /// <summary>
        /// A link to a dashboard tab by id alone: no name, no forensics filter, an unknown location
        /// type and -1 for both unused ids.
        /// </summary>
        public HotLinkNavigationInfo(int id)
            : this(null, HotLinkTargetTypes.DashboardTab, id, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1)
        {
        }

        public HotLinkNavigationInfo(string displayName, HotLinkTargetTypes type, int id, EventLogDataTypes forensicsType, int additionalId, LocationTypes deviceLocationType, int thirdId)
        {
            DisplayName = displayName;
            Type = type;
            Id = id;
            ForensicsType = forensicsType;
            AdditionalId = additionalId;
            DeviceLocationType = deviceLocationType;
            ThirdId = thirdId;
        }

        public string DisplayName { get; }

        public HotLinkTargetTypes Type { get; }

        public int Id { get; }

        public EventLogDataTypes ForensicsType { get; }

        public int AdditionalId { get; }

        public LocationTypes DeviceLocationType { get; }

        public int ThirdId { get; }

        /// <summary>
        /// Ends with a semicolon and a space; a null DisplayName shows as empty parentheses.
        /// </summary>
        public string LogInfo()
        {
            return $"Hot link to {Type} {Id} ({DisplayName}); {nameof(ForensicsType)} = {ForensicsType}; {nameof(AdditionalId)} = {AdditionalId}; {nameof(DeviceLocationType)} = {DeviceLocationType}; {nameof(ThirdId)} = {ThirdId}; ";
        }
    }
}
