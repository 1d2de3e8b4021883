using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// The whole list of work orders employees may enter (WorkOrderWhiteList table); it replaces the list held
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfWorkOrderWhiteListUpdate : ILoggable
    {
        [DataMember]
        public List<string> WhiteList { get; set; }

        public string LogInfo()
        {
            return $"{nameof(WhiteList)} count {WhiteList?.Count}; ";
        }
    }
}
