/*
 * Presents the portal as the device's main hardware. Its only hardware is the security camera
 * provider, which is exposed through IPortalHAL. Initialize drops any existing provider and hands
 * this object, with the result callback, to a web-camera initializer. Log in, securing, log out
 * and shutdown need no hardware steps and report NONE at once, while battery eject mode reports
 * NotSupportedError. Shutdown disposes the provider again.
 */
using System;
using System.Collections.Generic;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Portal
{
    //  The portal as the device's main hardware: its security cameras, found by the web-camera initializer
    public class PortalHardware : IMainHwInterface, IPortalHAL
    {
        public IDeviceInfo Info { get; }
        public ISecurityCameraProvider SecurityCameraInterface { get; set; }
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();

        public bool IsSimulator => false;
        public bool SupportsLogin => true;
        public bool SupportsLogout => true;
        /// <summary>
        /// With no provider set, before initialization or after shutdown, the count falls back to
        /// 0, giving "Portal cameras: 0".
        /// </summary>
        public string HwInfo => "Portal cameras: " + (SecurityCameraInterface?.ActiveCameraCount ?? 0);
        public Action SystemChangesMenuProvider => null;
        public Action TroubleshootingMenuProvider => null;

        public PortalHardware(IDeviceInfo info)
        {
            Info = info;
        }

        //------------------------------------------------------------------------------------------
        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            // Disposing and clearing the old provider first means a repeated Initialize releases
            // the previous camera provider before the web-camera initializer starts.
            SecurityCameraInterface?.Dispose();
            SecurityCameraInterface = null;
            new WebCamInitializer(this).Start(resultCallback);
        }

        //------------------------------------------------------------------------------------------
        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            resultCallback(ConditionCodes.NONE);
        }

        //------------------------------------------------------------------------------------------
        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            resultCallback(ConditionCodes.NONE);
        }

        //------------------------------------------------------------------------------------------
        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false)
        {
            // The hardware monitor object is handed back to the caller unchanged, along with NONE.
            resultCallback(ConditionCodes.NONE, hardwareMonitor);
        }

        //------------------------------------------------------------------------------------------
        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            // The portal reports battery eject mode as unsupported, so callers see
            // NotSupportedError rather than NONE.
            resultCallback(ConditionCodes.NotSupportedError);
        }

        //------------------------------------------------------------------------------------------
        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            // Releases the cameras and clears the reference, so HwInfo reports 0 and a later
            // Initialize starts from no provider.
            SecurityCameraInterface?.Dispose();
            SecurityCameraInterface = null;
            callback(ConditionCodes.NONE);
        }
    }
}
