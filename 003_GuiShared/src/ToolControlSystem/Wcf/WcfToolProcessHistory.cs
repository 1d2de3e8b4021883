using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    //  A tool's process history as the service streams it (DbStreamDataTypes.WcfToolProcessHistory)
    [Serializable, DataContract]
    public class WcfToolProcessHistory
    {
    }
}
