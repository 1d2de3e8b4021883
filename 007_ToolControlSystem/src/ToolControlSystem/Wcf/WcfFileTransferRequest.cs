/*
 * Identifies which file a transfer request refers to: Type gives the kind, TypeIndex the row id,
 * and TimeStampTicks the ticks of the file's update time, which the image pushers set to 0 when
 * there is none.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public partial class WcfFileTransferRequest
    {
        [DataMember]
        public FileTypes Type { get; set; }

        [DataMember]
        public int TypeIndex { get; set; }

        [DataMember]
        public long TimeStampTicks { get; set; }
    }
}
