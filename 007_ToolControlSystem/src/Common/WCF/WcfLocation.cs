/*
 * Carries location data between client and server. WcfLocation holds a location's identity, type,
 * customer id, name, notes, tag and optional template and contact, and raises change notifications
 * only when one of its text properties actually changes. WcfLocationClosure is one
 * ancestor-descendant row with its depth, used to express the location tree. WcfLocationGeneric is
 * a lightweight entry made of an id, a name and a type value. WcfLocationUpdate bundles a location
 * with its parent, configuration, audit types, profile relations, quantity monitors and favorites
 * for one edit request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfLocation : NotifyPropertyChangedBase, ILoggable, IActiveScreenObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public bool Deactivated { get; set; }

        private string mCustomerId;
        [DataMember]
        public string CustomerId
        {
            get => mCustomerId;
            set
            {
                // The comparison means that assigning the same value again raises no event; Name,
                // Notes and Tag follow the same rule.
                if (mCustomerId != value)
                {
                    mCustomerId = value;
                    OnPropertyChanged(nameof(CustomerId));
                }
            }
        }


        private string mName;
        [DataMember]
        public string Name
        {
            get => mName;
            set
            {
                if (mName != value)
                {
                    mName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }


        /// <summary>
        /// Null means no template, and LogInfo then leaves it out.
        /// </summary>
        [DataMember]
        [IsDbForeignKey]
        public int? TemplateId { get; set; }


        [DataMember]
        public LocationTypes LocationType { get; set; }


        private string mNotes;
        [DataMember]
        public string Notes
        {
            get => mNotes;
            set
            {
                if (mNotes != value)
                {
                    mNotes = value;
                    OnPropertyChanged(nameof(Notes));
                }
            }
        }


        private string mTag;
        [DataMember]
        public string Tag
        {
            get => mTag;
            set
            {
                if (mTag != value)
                {
                    mTag = value;
                    OnPropertyChanged(nameof(Tag));
                }
            }
        }

        [DataMember]
        [IsDbForeignKey]
        public int? ContactId { get; set; }

        /// <summary>
        /// Reads the backing field directly, so it always matches Name and never raises a
        /// notification.
        /// </summary>
        [ExcludeFromUpdateTest]
        public string DisplayName { get => mName; }


        /// <summary>
        /// Constructor for required for deserialization by the wcf
        /// </summary>
        private WcfLocation() { }
        /// <summary>
        /// Constructor used to build empty classes
        /// </summary>
        public WcfLocation(LocationTypes type)
        {
            // Only Deactivated and LocationType are set here; Id stays 0 and every string stays
            // null until it is filled in.
            Deactivated = false;
            LocationType = type;
        }

        public string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            logStr.Append($"{nameof(Id)} = {Id}; ");
            logStr.Append($"{nameof(Deactivated)} = {Deactivated}; ");
            logStr.Append($"{nameof(CustomerId)} = {CustomerId}; ");
            logStr.Append($"{nameof(Name)} = {Name}; ");
            // TemplateId and ContactId are written only when present, while the string fields
            // always appear, empty when null.
            if (TemplateId != null) logStr.Append($"{nameof(TemplateId)} = {TemplateId.Value}; ");
            logStr.Append($"{nameof(LocationType)} = {LocationType}; ");
            logStr.Append($"{nameof(Notes)} = {Notes}; ");
            logStr.Append($"{nameof(Tag)} = {Tag}; ");
            if (ContactId != null) logStr.Append($"{nameof(ContactId)} = {ContactId.Value}; ");

            return logStr.ToString();
        }

        public bool IsProtectedLocation()
        {
            // EventLog.ROOT_LOCATION_ID has been marked as an undeletable and 
            // undeactivateable location, we need to prevent client attempts to do so
            return Id == ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
        }
    }

    /// <summary>
    /// One row of a closure table: a row for each ancestor-descendant pair, with Depth counting the
    /// steps between them. WcfLocationClosureExtensions queries lists of these rows.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfLocationClosure : ILoggable
    {
        [DataMember]
        public int Ancestor { get; set; }

        [DataMember]
        public int Descendant { get; set; }

        [DataMember]
        public int Depth { get; set; }

        public string LogInfo()
        {
            return $"{nameof(Ancestor)}: {Ancestor} {nameof(Descendant)}: {Descendant} {nameof(Depth)}: {Depth}; ";
        }
    }

    [Serializable]
    [DataContract]
    public class WcfLocationGeneric : ILoggable, IScreenObject
    {
        /// <summary>
        /// Constructor for required for deserialization by the wcf
        /// </summary>
        private WcfLocationGeneric() { }
        /// <summary>
        /// Constructor for when we have actual types we want to assign
        /// </summary>
        public WcfLocationGeneric(int id, string name, LocationGenericTypes types)
        {
            Id = id;
            Name = name;
            Types = types;
        }

        public string DisplayName => Name;

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Derived rather than stored: true only when Types equals
        /// LocationGenericTypes.Deactivated. It has no DataMember, so the data contract leaves it
        /// out.
        /// </summary>
        [ExcludeFromUpdateTest]
        public bool Deactivated => Types.Equals(LocationGenericTypes.Deactivated) ? true: false;

        [DataMember]
        public string Name { get; set; }
        
        [DataMember]
        public LocationGenericTypes Types { get; set; }

        public string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            logStr.Append($"{nameof(Id)} = {Id}; ");
            logStr.Append($"{nameof(Name)} = {Name}; ");
            logStr.Append($"{nameof(Types)} = {Types}; ");

            return logStr.ToString();
        }
    }

    [Serializable]
    [DataContract]
    public class WcfLocationUpdate : ILoggable
    {
        [DataMember]
        public WcfLocation Location { get; set; }

        /// <summary>
        /// Optional; LogInfo writes it only when it has a value.
        /// </summary>
        [DataMember]
        public int? ParentId { get; set; }

        [DataMember]
        public WcfConfig Configuration { get; set; }

        [DataMember]
        public List<int> AuditTypeIds { get; set; }

        [DataMember]
        public List<WcfProfileRelation> EmployeeProfiles { get; set; }

        [DataMember]
        public List<WcfProfileRelation> GroupProfiles { get; set; }


        [DataMember]
        public WcfToolQuantityMonitor[] ToolQuantityMonitors { get; set; }

        [DataMember]
        public List<int> LocationFavoriteIds { get; set; }

        /// <summary>
        /// Written to the log only when Location is set and deactivated.
        /// </summary>
        [DataMember]
        public bool DeactivateToolsOfDeactivatedDevice { get; set; }

        /// <summary>
        /// Logged as a special-mode marker when true, and only when Location is set.
        /// </summary>
        [DataMember]
        public bool OperateOnSubLocationsOnly { get; set; }
        public string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            // The deactivation and sub-location lines are nested under this check, so with a null
            // Location neither is written, even if its flag is true.
            if (Location != null)
            {
                logStr.Append(Location.LogInfo());
                if (Location.Deactivated)
                {
                    logStr.Append($"{nameof(DeactivateToolsOfDeactivatedDevice)}: {DeactivateToolsOfDeactivatedDevice}; ");
                }
                if (OperateOnSubLocationsOnly)
                {
                    logStr.Append("PROCESSING SUB LOCATIONS ONLY SPECIAL MODE; ");
                }
            }

            if (ParentId != null) logStr.Append($"{nameof(ParentId)}: {ParentId.Value}; ");

            // Profile lists log only their counts, not their entries.
            if (EmployeeProfiles != null) logStr.Append($"{nameof(EmployeeProfiles)} count {EmployeeProfiles.Count()}; ");
            if (GroupProfiles != null) logStr.Append($"{nameof(GroupProfiles)} count {GroupProfiles.Count()}; ");

            if (AuditTypeIds != null)
            {
                // The ids are joined with commas and no trailing semicolon, so the next section
                // follows directly; an empty list writes only the label.
                logStr.Append($"AuditTypeIds: " + String.Join(", ", AuditTypeIds));
            }

            if (Configuration != null)
            {
                // The configuration summary starts on a new line; every other part stays on the
                // same line.
                logStr.Append("\n" + Configuration.LogInfo());
            }

            if(ToolQuantityMonitors != null)
            {
                logStr.Append($"ToolQuantityMonitors: ");
                // Each monitor's LogInfo is appended in array order; a null element would throw
                // here.
                foreach (var tqm in ToolQuantityMonitors) logStr.Append(tqm.LogInfo());
            }

            if (LocationFavoriteIds != null)
            {
                logStr.Append($"LocationFavoriteIds: " + String.Join(", ", LocationFavoriteIds));
            }

            return logStr.ToString();
        }
    }
}
