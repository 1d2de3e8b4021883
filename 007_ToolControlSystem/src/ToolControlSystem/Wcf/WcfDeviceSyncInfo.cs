/*
 * Carries what a device and the service compare when syncing. WcfDeviceDrawerSyncInfo bundles one
 * drawer's pockets, pallets and training state (a WcfDrawerData), using local ids.
 * WcfDevicePartNumberSyncInfo pairs the device's and the service's default tool for one part
 * number with a master tool update. Only WcfDrawerData is also marked Serializable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// The pockets, ROIs and pallets of one drawer of a device, as the device has them (local ids)
    /// </summary>
    [DataContract]
    public class WcfDeviceDrawerSyncInfo : ILoggable
    {
        [DataMember]
        public int Drawer { get; set; }

        [DataMember]
        public int DeviceLocationID { get; set; }

        [DataMember]
        public List<WcfPocketSyncData> PocketInfo { get; set; }

        [DataMember]
        public List<WcfPallet> PalletInfo { get; set; }

        [DataMember]
        public WcfDrawerData DrawerData { get; set; }

        public string LogInfo()
        {
            // Null lists are logged as zero counts; the pockets and pallets themselves are not
            // logged.
            return $"{nameof(Drawer)} = {Drawer}; {nameof(DeviceLocationID)} = {DeviceLocationID}; " +
                   $"Pockets = {PocketInfo?.Count ?? 0}; Pallets = {PalletInfo?.Count ?? 0}; ";
        }
    }

    /// <summary>
    /// One row of the DrawerData table of a device: the state of a drawer's training
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfDrawerData : ILoggable
    {
        /// <summary>
        /// Only the drawer number is set; flags start false and every timestamp stays
        /// DateTime.MinValue until assigned, since none of them is nullable.
        /// </summary>
        public WcfDrawerData(int drawerNumber)
        {
            DrawerNumber = drawerNumber;
        }

        [DataMember]
        public int DrawerNumber { get; set; }

        [DataMember]
        public bool ValidCameraTraining { get; set; }

        [DataMember]
        public DateTime CameraTrainingDateTime { get; set; }

        [DataMember]
        public bool ValidSignatureTraining { get; set; }

        [DataMember]
        public DateTime FullSignatureTrainingDateTime { get; set; }

        [DataMember]
        public bool HasIndividualSignatureTraining { get; set; }

        [DataMember]
        public DateTime IndividualSignatureTrainingDateTime { get; set; }

        [DataMember]
        public bool BadScan { get; set; }

        [DataMember]
        public DateTime BadScanDateTime { get; set; }

        public string LogInfo()
        {
            // Leaves out HasIndividualSignatureTraining and all four timestamps.
            return $"{nameof(DrawerNumber)} = {DrawerNumber}; {nameof(ValidCameraTraining)} = {ValidCameraTraining}; " +
                   $"{nameof(ValidSignatureTraining)} = {ValidSignatureTraining}; {nameof(BadScan)} = {BadScan}; ";
        }
    }

    /// <summary>
    /// A device default tool and the service's default tool and master tool for the same part number
    /// </summary>
    [DataContract]
    public class WcfDevicePartNumberSyncInfo : ILoggable
    {
        [DataMember]
        public WcfDefaultTool DeviceDefaultTool { get; set; }

        [DataMember]
        public WcfDefaultTool ServiceDefaultTool { get; set; }

        [DataMember]
        public WcfMasterToolUpdate MasterToolUpdate { get; set; }

        public string LogInfo()
        {
            // Any of the three may be null; a null member logs as nothing after its "= ".
            return $"{nameof(DeviceDefaultTool)} = {DeviceDefaultTool?.LogInfo()}; {nameof(ServiceDefaultTool)} = {ServiceDefaultTool?.LogInfo()}; " +
                   $"{nameof(MasterToolUpdate)} = {MasterToolUpdate?.LogInfo()}; ";
        }
    }
}
