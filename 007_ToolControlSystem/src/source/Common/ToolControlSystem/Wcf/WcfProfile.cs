/*
 * Defines serializable records for user profiles and the links between them. WcfProfile holds a
 * named set of permissions and can check whether another profile matches it. WcfProfileGranting
 * and WcfProfileRelation link two profile IDs, and the relation compares by value.
 * WcfProfileToLocation links a profile to an owner and a location. WcfProfilesGrantingUpdate
 * carries a batch of grantings for one profile and can re-stamp them all with a new profile ID.
 * WcfProfileWithGrantables pairs one profile with the grantings it can give.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Profile represents whether a user has permission to perform certain activities.
    /// </summary>
    [Serializable, DataContract]
    public class WcfProfile : ILoggable
    {
        /// <summary>
        /// Profile ID.
        /// </summary>
        [DataMember, ExcludeFromUpdateTest]
        public int Id { get; set; }

        /// <summary>
        /// True if profile is locked for modifications, false otherwise.
        /// </summary>
        [DataMember]
        public bool Protected { get; set; }

        /// <summary>
        /// Profile name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// True if the profile should be deleted on save.
        /// </summary>
        [DataMember, ExcludeFromUpdateTest]
        public bool Delete { get; set; }

        /// <summary>
        /// ID of profile that employees associated with this one should be moved to on save when the profile is deleted.
        /// </summary>
        [DataMember, ExcludeFromUpdateTest]
        public int? ReplacementProfileId { get; set; }

        /// <summary>
        /// Permissions are compared by ProfilesMatch but never written by LogInfo.
        /// </summary>
        [DataMember]
        public WcfPermission[] Permissions { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append("Name = " + Name + "; ");
            sb.Append($"{nameof(Protected)} = {Protected}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");

            if (ReplacementProfileId != null)
            {
                sb.Append($"{nameof(ReplacementProfileId)} = {ReplacementProfileId}; ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Id is not compared, and Name is compared ignoring case. The permission check runs in one
        /// direction: every permission of this profile must appear in the other with the same
        /// Allowed value, and extra permissions in the other are ignored. For example, this {A:
        /// true} against other {A: true, B: false} gives true, but reversing the call gives false.
        /// A null other throws when its Name is read.
        /// </summary>
        public bool ProfilesMatch(WcfProfile other)
        {
            if (string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase)
                && this.Protected == other.Protected
                && this.Delete == other.Delete 
                && this.ReplacementProfileId == other.ReplacementProfileId)
            {
                // Returns false whenever either array is null, even when both are null.
                if (other.Permissions == null || this.Permissions == null)
                {
                    return false;
                }

                foreach (var perm in this.Permissions)
                {
                    // If the other profile lists the same task twice, only its first entry is
                    // compared.
                    var otherPerm = other.Permissions.FirstOrDefault(p => p.Task == perm.Task);
                    if (otherPerm == null || otherPerm.Allowed != perm.Allowed)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Profile Granting database object. Pertains to permission flags that allow this profile to be assigned to users.
    /// </summary>
    [Serializable, DataContract]
    public class WcfProfileGranting : ILoggable
    {
        /// <summary>
        /// Profiles to which this permission is granting
        /// </summary>
        [DataMember]
        public int GrantingProfileId { get; set; }

        /// <summary>
        /// The ID of the target Profile.
        /// </summary>
        [DataMember]
        public int TargetProfileId { get; set; }

        public string LogInfo()
        {
            return
                $"{nameof(WcfProfileGranting)}: {GrantingProfileId}, {TargetProfileId}; ";
        }
    }

    [Serializable, DataContract]
    public class WcfProfileRelation : ILoggable, IEquatable<WcfProfileRelation>
    {
        [DataMember]
        public int ProfileID { get; set; }

        [DataMember]
        public int TargetID { get; set; }

        /// <summary>
        /// Equality is by both IDs. Together with GetHashCode, this lets IEquatable-aware
        /// collections such as HashSet&lt;T&gt; treat equal pairs as one. A null argument throws.
        /// </summary>
        public bool Equals(WcfProfileRelation other)
        {
            return this.ProfileID == other.ProfileID && this.TargetID == other.TargetID;
        }

        public override int GetHashCode()
        {
            // Starts from a fixed seed times a multiplier, XORs in ProfileID, multiplies again,
            // then XORs in TargetID. Because * binds tighter than ^, the last XOR is applied after
            // the second multiply. The unchecked context lets the multiplications wrap on
            // overflow, and equal pairs always hash equally.
            return unchecked((((int) 2166136261 * 16777619) ^ this.ProfileID) * 16777619 ^ this.TargetID);
        }

        public string LogInfo()
        {
            return              
                $"{nameof(WcfProfileRelation)}: {ProfileID}, {TargetID}; ";
        }
    }

    /// <summary>
    /// Carries no DataContract attributes and exposes public fields rather than properties.
    /// </summary>
    public class WcfProfilesGrantingUpdate : ILoggable
    {
        public int ProfileId;
        public WcfProfileGranting[] ProfilesGranted;

        public string LogInfo()
        {
            var gb = new StringBuilder();
            gb.Append($"{nameof(ProfileId)} = {ProfileId}; ");
            if (ProfilesGranted != null)
            {
                gb.Append("ProfilesGranted: ");
                foreach (var granting in ProfilesGranted)
                {
                    // Only each granting's target ID is logged, not its granting ID.
                    gb.Append($"{granting.TargetProfileId}; ");
                }
            }
            return gb.ToString();

        }

        /// <summary>
        /// Afterwards the batch and every granting in it refer to the same profile ID.
        /// ProfilesGranted must not be null, because the loop would then throw.
        /// </summary>
        public void UpdateGrantingProfileId(int profileId)
        {
            this.ProfileId = profileId;
            foreach (var granting in this.ProfilesGranted)
            {
                granting.GrantingProfileId = profileId;
            }
        }
    }

    /// <summary>
    /// Identifies an assignment of a profile to a location.
    /// </summary>
    [Serializable, DataContract]
    public class WcfProfileToLocation : ILoggable
    {
        [DataMember]
        public int OwnerID { get; set; }

        [DataMember]
        public int ProfileID { get; set; }

        [DataMember]
        public int LocationID { get; set; }

        public string LogInfo()
        {
            return
                $"{nameof(OwnerID)}: {OwnerID}, {nameof(ProfileID)}: {ProfileID}, {nameof(LocationID)}: {LocationID}; ";
        }
    }

    /// <summary>
    /// LogInfo requires both Profile and GrantableProfiles to be non-null.
    /// </summary>
    public class WcfProfileWithGrantables : ILoggable
    {
        public WcfProfile Profile { get; set; }
        public List<WcfProfileGranting> GrantableProfiles { get; set; }

        public string LogInfo()
        {
            var info = new StringBuilder();
            info.AppendLine("Profile = " + this.Profile.LogInfo() + "; ");
            info.AppendLine("GrantableProfiles = ");
            // Writes one line per granting.
            this.GrantableProfiles.ForEach(gp => info.AppendLine(gp.LogInfo()));

            return info.ToString();
        }
    }
}
