/*
 * Defines a serializable data-contract record for a tool owned by an employee. It raises change
 * notifications for its string properties and keeps tool statuses in two forms that stay in sync.
 * StatusFlags is a 64-bit mask and is the only status form that is serialized. Statuses is an
 * array built from that mask on first read and then cached. Writing either form resets or
 * recomputes the other, and LogInfo reads both.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfPersonalTool : NotifyPropertyChangedBase, ILoggable
    {
        private string mPartNumber;
        private string mDescription;
        private string mNotes;
        /// <summary>
        /// Bit n set means the status whose numeric value is n applies.
        /// </summary>
        private ulong mStatusFlags;
        /// <summary>
        /// Cache for the Statuses getter; null means it must be rebuilt from mStatusFlags on the
        /// next read.
        /// </summary>
        private ToolStatuses[] mStatuses;

        [DataMember, ExcludeFromUpdateTest]
        public int Id { get; set; }

        [DataMember]
        public int OwnerId { get; set; }

        [DataMember]
        public string PartNumber
        {
            get { return mPartNumber; }
            set
            {
                // Assigning the same value raises no PropertyChanged event. Only an actual change
                // notifies listeners.
                if (mPartNumber != value)
                {
                    mPartNumber = value;
                    this.OnPropertyChanged(nameof(this.PartNumber));
                }
            }
        }

        [DataMember]
        public string Description
        {
            get { return mDescription; }
            set
            {
                if (mDescription != value)
                {
                    mDescription = value;
                    this.OnPropertyChanged(nameof(this.Description));
                }
            }
        }

        [DataMember]
        public string Notes
        {
            get { return mNotes; }
            set
            {
                if (mNotes != value)
                {
                    mNotes = value;
                    this.OnPropertyChanged(nameof(this.Notes));
                }
            }
        }

        [DataMember]
        public ulong StatusFlags
        {
            get
            {
                return mStatusFlags;
            }
            set
            {
                if (mStatusFlags != value)
                {
                    // Unlike the string properties, this setter raises no PropertyChanged. It only
                    // drops the cached array so the two forms cannot disagree.
                    mStatusFlags = value;
                    // clear out stored statuses so that they can be converted the next time the 'Statuses' getter is accessed
                    mStatuses = null;
                }
            }
        }

        /// <summary>
        /// Has no DataMember, so it is not transmitted. A receiver rebuilds it from StatusFlags the
        /// first time it is read.
        /// </summary>
        [ExcludeFromMatchTest, ExcludeFromUpdateTest]
        public ToolStatuses[] Statuses
        {
            get
            {
                //convert flags to array of statuses
                if (mStatuses == null)
                {
                    // BitArray indexes bits from the lowest bit of the first byte, so on a
                    // little-endian machine the index equals the bit position. For example, flags
                    // 5 (binary 101) yield statuses with values 0 and 2. Flags 0 yield an empty
                    // array.
                    mStatuses =
                        new BitArray(BitConverter.GetBytes(this.StatusFlags))
                            .Cast<bool>()
                            .Select((isSet, idx) => new {isSet, idx})
                            .Where(pair => pair.isSet)
                            .Select(pair => (ToolStatuses) pair.idx)
                            .ToArray();
                }
                return mStatuses;
            }
            set
            {
                // The given array becomes the cache as-is, so later reads return that same array
                // in the same order.
                mStatuses = value;
                if (value == null)
                {
                    // A null assignment clears every flag. The next read then finds a null cache
                    // and rebuilds it from 0, giving an empty array.
                    mStatusFlags = 0;
                }
                else
                {
                    ulong tempSum = 0;
                    // Each status contributes 2 raised to its numeric value. For example, statuses
                    // 0 and 2 sum to 1 + 4 = 5.
                    value.Select(ts => (ulong) Math.Pow(2, (int) ts)).ToList().ForEach(v => tempSum += v);
                    this.mStatusFlags = tempSum;
                }
            }
        }

        [DataMember, ExcludeFromMatchTest, ExcludeFromUpdateTest]
        public string OwnerDisplayName { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(this.Id)} = {this.Id};");
            sb.Append($"{nameof(this.OwnerId)} = {this.OwnerId};");

            // OwnerDisplayName is skipped when null, while the three string fields below are
            // always written, appearing empty when null.
            if (this.OwnerDisplayName != null)
            {
                sb.Append("OwnerDisplayName = " + this.OwnerDisplayName + ";");
            }

            sb.Append("PartNumber = " + this.PartNumber + ";");
            sb.Append("Description = " + this.Description + ";");
            sb.Append("Notes = " + this.Notes + ";");

            // Reading Statuses here may fill the cache. The status section is written only when at
            // least one flag bit is set, and shows the raw mask before the names.
            if (this.Statuses.Length > 0)
            {
                sb.Append($"{nameof(this.Statuses)}: ({this.StatusFlags}) {string.Join(", ", this.Statuses)}");
            }

            return sb.ToString();
        }
    }
}
