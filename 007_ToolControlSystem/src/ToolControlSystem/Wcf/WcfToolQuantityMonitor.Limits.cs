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

        public void Delete()
        {
            IsDeleted = true;
        }
    }
}
