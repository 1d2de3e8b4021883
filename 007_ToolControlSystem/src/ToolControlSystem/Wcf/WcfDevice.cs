/*
 * Carries a device row and the message that adds a device. WcfDevice holds serial number, software
 * and host details, plus its inventory location and optional tool id. WcfDeviceUpdate wraps a
 * device with an optional parent location and the default tool, master tool and tool sent along
 * with it. Both log through LogInfo, and the update's output starts with the device's own.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the Devices table: a device, its location and the tool that stands for it
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfDevice : ILoggable
    {
        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string SoftwareVersion { get; set; }

        [DataMember]
        public DateTime? LastConnect { get; set; }

        [IsDbForeignKey]
        [DataMember]
        public int InventoryLocationId { get; set; }

        /// <summary>
        /// Nullable; LogInfo writes it only when set.
        /// </summary>
        [IsDbForeignKey]
        [DataMember]
        public int? ToolId { get; set; }

        [DataMember]
        public int DetectionTolerance { get; set; }

        [DataMember]
        public string PcInfo { get; set; }

        [DataMember]
        public string OsVersion { get; set; }

        [DataMember]
        public string HwInfo { get; set; }

        public string LogInfo()
        {
            // Leaves out LastConnect, PcInfo, OsVersion and HwInfo.
            var info = new StringBuilder();
            info.Append($"{nameof(SerialNumber)} = {SerialNumber}; ");
            info.Append($"{nameof(SoftwareVersion)} = {SoftwareVersion}; ");
            info.Append($"{nameof(InventoryLocationId)} = {InventoryLocationId}; ");
            if (ToolId != null) info.Append($"{nameof(ToolId)} = {ToolId}; ");
            info.Append($"{nameof(DetectionTolerance)} = {DetectionTolerance}; ");
            return info.ToString();
        }
    }

    /// <summary>
    /// A device with what adding it creates: its default tool, master tool and tool
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfDeviceUpdate : ILoggable
    {
        [DataMember]
        public WcfDevice Device { get; set; }

        /// <summary>
        /// Nullable; logged only when set.
        /// </summary>
        [DataMember]
        public int? ParentLocationId { get; set; }

        [DataMember]
        public WcfDefaultTool DefaultTool { get; set; }

        [DataMember]
        public WcfMasterTool MasterTool { get; set; }

        [DataMember]
        public WcfTool Tool { get; set; }

        public string LogInfo()
        {
            // Starts from the device's log text, or empty when Device is null, then appends each
            // optional member only when present. Nested LogInfo output follows "Name: " directly
            // and ends in its own "; ".
            var info = new StringBuilder(Device?.LogInfo() ?? string.Empty);
            if (ParentLocationId != null) info.Append($"{nameof(ParentLocationId)} = {ParentLocationId}; ");
            if (DefaultTool != null) info.Append($"{nameof(DefaultTool)}: {DefaultTool.LogInfo()}");
            if (MasterTool != null) info.Append($"{nameof(MasterTool)}: {MasterTool.LogInfo()}");
            if (Tool != null) info.Append($"{nameof(Tool)}: {Tool.LogInfo()}");
            return info.ToString();
        }
    }
}
