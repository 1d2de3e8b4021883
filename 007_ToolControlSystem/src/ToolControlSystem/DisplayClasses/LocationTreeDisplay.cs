/*
 * Turns a service location into a tree node with its parent id, name, customer id and type, plus
 * an Enabled flag that is the inverse of the location's Deactivated flag. The parameterless
 * constructor leaves every member at its default for callers that fill them in.
 */
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    //  A location as the location tree shows it: its place under its parent, and whether it may be picked
    public class LocationTreeDisplay : IScreenObject
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string CustomerId { get; set; }
        public LocationTypes LocationType { get; set; }
        public bool Enabled { get; set; }

        private string mDisplayName;
        public string DisplayName
        {
            // Falls back to Name until a display name is set; setting null brings the fallback
            // back.
            get => mDisplayName ?? Name;
            set => mDisplayName = value;
        }

        public LocationTreeDisplay()
        {
        }

        public LocationTreeDisplay(WcfLocation location, int parentId = -1)
        {
            Id = location.Id;
            // Stays -1 when the caller passes no parent.
            ParentId = parentId;
            Name = location.Name;
            CustomerId = location.CustomerId;
            LocationType = location.LocationType;
            Enabled = !location.Deactivated;
        }

        /// <summary>
        /// Lets controls that call ToString show the display name.
        /// </summary>
        public override string ToString() => DisplayName;
    }
}
