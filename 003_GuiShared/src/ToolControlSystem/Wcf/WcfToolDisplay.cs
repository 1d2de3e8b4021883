using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    //  A tool as the service streams it for display (DbStreamDataTypes.WcfToolDisplay)
    [Serializable, DataContract]
    public class WcfToolDisplay
    {
    }
}
