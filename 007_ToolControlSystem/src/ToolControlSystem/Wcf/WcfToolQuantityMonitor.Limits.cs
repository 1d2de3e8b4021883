using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    public partial class WcfToolQuantityMonitor
    {
        [DataMember]
        public decimal? Minimum { get; set; }

        [DataMember]
        public decimal? Maximum { get; set; }

        [DataMember]
        public decimal? ReorderPoint { get; set; }

        [DataMember]
        public decimal? ReorderQuantity { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Edited in the client and not yet saved
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Where the monitor is, as shown in validation messages
        /// </summary>
        [DataMember]
        public string LocationPath { get; set; }

        /// <summary>
        /// The master tool's part number, description and issue unit, as the client shows them
        /// </summary>
        public string PartNumber { get; set; }

        public string Description { get; set; }

        public string Units { get; set; }

        public void Delete()
        {
            IsDeleted = true;
        }
    }
}
