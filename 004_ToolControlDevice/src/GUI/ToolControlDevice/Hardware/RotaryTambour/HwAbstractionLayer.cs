/*
 * Holds the rotary tambour's hardware interfaces, which initializers fill in through the property
 * setters, and hands out the initializer that populates them. When a locker hub is attached, the
 * locker hub initializer and the rotary tambour initializer run together through a combined
 * initializer. Shutdown releases each interface that was set and clears its reference, so a later
 * initialization starts from empty properties.
 */
using System;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.WebCam;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    internal class HwAbstractionLayer : IRotaryTambourHAL, IRotaryTambourHalInitializer,
        IWebCamParent, ILockerHubHAL
    {
        public HwAbstractionLayer(bool lockerHubAttached)
        {
            LockerHubAttached = lockerHubAttached;
        }

        public bool LockerHubAttached { get; }

        /// <summary>
        /// Set by RotaryTambourCbInitializer once the control board answers its version query; null
        /// before that and again after Shutdown.
        /// </summary>
        public IRotaryTambourController RotaryControlInterface { get; set; }

        /// <summary>
        /// BoardVersion receives the version string the control board returns during
        /// initialization.
        /// </summary>
        public string BoardVersion { get; set; }
        public string CbiVersion { get; set; }

        public ISecurityCameraProvider WebCameraInterface { get; set; }

        public IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw)
        {
            if (LockerHubAttached)
            {
                // Both initializers are passed as factories, locker hub first, so neither is
                // constructed until the combined initializer invokes its entry.
                return new HardwareInitializerCombined(
                    new System.Collections.Generic.List<System.Func<IHardwareInitializer>>()
                    {
                        () => new global::ToolControlDevice.Hardware.LockerHub.Initializer(deviceInfo, hw),
                        () => new Initializer(this, deviceInfo.DeviceParameters)
                    }
                    , ConditionLocations.RotaryTambour_HardwareInitializerCombined);
            }

            return new Initializer(this, deviceInfo.DeviceParameters);
        }

        /// <summary>
        /// Each interface is disposed and nulled only if it is set, so a repeated call or a call
        /// before initialization skips the disposal. The callback always receives NoError.
        /// </summary>
        public void Shutdown(Action<ConditionCodes> callback)
        {
            if (RotaryControlInterface != null)
            {
                RotaryControlInterface.Dispose();
                RotaryControlInterface = null;
            }

            if (DoorControlInterface != null)
            {
                DoorControlInterface.Dispose();
                DoorControlInterface = null;
            }

            if (DropChuteDoorInterface != null)
            {
                DropChuteDoorInterface.Dispose();
                DropChuteDoorInterface = null;
            }

            if (DropChuteScannerInterface != null)
            {
                DropChuteScannerInterface.Dispose();
                DropChuteScannerInterface = null;
            }

            callback?.Invoke(ConditionCodes.NoError);
        }

        public IHardwareCommandExecuter DoorControlInterface { get; set; }

        public IDropChuteDoors DropChuteDoorInterface { get; set; }

        public IDropChuteScanner DropChuteScannerInterface { get; set; }
        public IFxDoorStateChangeProvider DoorStateChangeInterface { get; set; }

        public event Action<int, bool> DoorStateChangedEvent;

        public IHardwareInitializer GetDoorControlRecoveryInitializer(FxSetupDisplay setupInfo, bool bypassOpenDoorCheck)
        {
            return new CbiBoard.Initializer(this, setupInfo, 150, bypassOpenDoorCheck);
        }
    }
}
