/*
 * Keys a quantity monitor by location and master tool and logs only those two ids; limits, the
 * delete flag and fields not marked DataMember come from the other part.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public partial class WcfToolQuantityMonitor : ILoggable
    {
        [DataMember]
        [IsDbForeignKey]
        public int LocationID { get; set; }

        [DataMember]
        [IsDbForeignKey]
        public int MasterToolID { get; set; }

        public string LogInfo()
        {
            return $"{nameof(LocationID)} = {LocationID}; {nameof(MasterToolID)} = {MasterToolID}; ";
        }
    }
}
