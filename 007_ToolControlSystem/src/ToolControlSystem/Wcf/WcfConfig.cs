/*
 * Gives WcfConfig its data contract and its LocationId foreign key; LogInfo writes only
 * LocationId, none of the location's settings.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public partial class WcfConfig : ILoggable
    {
        [DataMember]
        [IsDbForeignKey]
        public int LocationId { get; set; }

        public string LogInfo()
        {
            return $"{nameof(LocationId)} = {LocationId}; ";
        }
    }
}
