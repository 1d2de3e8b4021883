/*
 * Defines the wire form of a group and of a group edit request. WcfGroup carries the group's id,
 * name, activation flag and home location, raises change notifications when Name or HomeLocationId
 * is set, formats itself as a log line and offers one jump link. WcfGroupUpdate bundles a group
 * with employee ids and location profile relations, and its log line gives only the counts of
 * those lists, not their contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Common;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfGroup : NotifyPropertyChangedBase, ILoggable, IActiveScreenObject, IHotLinkListProvider
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public bool Deactivated { get; set; }
        private string mName;
        [DataMember]
        public string Name { get => mName; set { mName = value; OnPropertyChanged(nameof(Name)); } }
        private int mHomeLocationId;

        [DataMember]
        [IsDbForeignKey]
        public int HomeLocationId { get => mHomeLocationId; set { mHomeLocationId = value; OnPropertyChanged(nameof(HomeLocationId)); } }


        public string DisplayName => Name;

        public string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            logStr.Append($"{nameof(Id)} = {Id}; ");
            logStr.Append($"{nameof(Deactivated)} = {Deactivated}; ");
            logStr.Append($"{nameof(Name)} = {Name}; ");
            logStr.Append($"{nameof(HomeLocationId)} = {HomeLocationId}; ");

            return logStr.ToString();
        }


        /// <summary>
        /// Returns an empty list when several objects are selected; for a single selection it holds
        /// one jump link built from Id and HomeLocationId, with -1 for the two trailing arguments.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            List<HotLinkOption> options = new List<HotLinkOption>();

            if (isSingleSelection)
            {
                options.Add( // jump link
                        new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Group, Id, HomeLocationId,  -1, -1)
                    );
            }
            return options;
        }
    }

    public class WcfGroupUpdate : ILoggable
    {
        [DataMember]
        public WcfGroup Group { get; set; }
        [DataMember]
        public List<int> Employees { get; set; }
        [DataMember]
        public List<WcfProfileRelation> LocationProfiles { get; set; }

        /// <summary>
        /// Each part is skipped when null, so an update with nothing set logs an empty string.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            if (Group != null) logStr.Append(Group.LogInfo());
            if (Employees != null) logStr.Append($"{nameof(Employees)} count {Employees.Count()}; ");
            if (LocationProfiles != null) logStr.Append($"{nameof(LocationProfiles)} count {LocationProfiles.Count()}; ");

            return logStr.ToString();
        }
    }
}
