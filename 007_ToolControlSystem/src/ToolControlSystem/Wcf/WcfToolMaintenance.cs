/*
 * Links a tool to a master maintenance with nullable due and warning dates; the other part of this
 * partial class adds the counts and last maintenance date.
 */
using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public partial class WcfToolMaintenance
    {
        [DataMember]
        [IsDbForeignKey]
        public int ToolId { get; set; }

        [DataMember]
        [IsDbForeignKey]
        public int MasterMaintenanceId { get; set; }

        [DataMember]
        [IsDbNullable]
        public DateTime? DueDate { get; set; }

        [DataMember]
        [IsDbNullable]
        public DateTime? WarningDate { get; set; }
    }
}
