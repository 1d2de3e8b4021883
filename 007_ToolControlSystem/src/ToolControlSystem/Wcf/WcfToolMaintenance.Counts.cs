/*
 * Adds to WcfToolMaintenance the nullable last-maintenance date and the cycle, use and issue
 * counts, sent as data members with the keys declared in the other part.
 */
using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    public partial class WcfToolMaintenance
    {
        [DataMember]
        [IsDbNullable]
        public DateTime? DateLastMaintenance { get; set; }

        [DataMember]
        [IsDbNullable]
        public int? Cycles { get; set; }

        [DataMember]
        [IsDbNullable]
        public int? Uses { get; set; }

        [DataMember]
        [IsDbNullable]
        public int? Issues { get; set; }
    }
}
