/*
 * Carries two flags that turn off GZip streaming and BinaryFormatter streaming; a new instance has
 * both off, so streaming stays enabled.
 */
using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public partial class WcfServiceInfo
    {
        [DataMember]
        public bool DisableGZipStreaming { get; set; }

        [DataMember]
        public bool DisableBinaryFormatterStreaming { get; set; }
    }
}
