using System;
using GuiShared;
using GuiShared.Device.Login;
using ToolControlDevice.Login;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.StateManagers
{
    //  The portal: a badge logs in through the portal's permission checker (an I-beam scan asks for the front door instead),
    //  its hardware is the portal's security cameras; log out by the log out button
    public class PortalStateManager : AbstractDeviceStateManager, IPortalStateManager
    {
        public PortalStateManager(IDeviceInfo deviceInfo, bool testMode = false) : base(deviceInfo, testMode)
        {
        }

        protected override AbstractLogInPermissionChecker CreateLogInPermissionChecker(IDeviceInfoBase info)
        {
            return new LogInPermissionCheckerPortal(info);
        }

        protected override void DeviceSpecificDispose()
        {
        }

        public override string LogOutMessage => GUIStrings.LogoutClick;

        protected override SoundFiles DeviceOpenNagSound => SoundFiles.DEVICE_CABINET_NAG;

        protected override StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result)
        {
            return StateManagerStates.Idle;
        }

        protected override void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback)
        {
            HardwareInterface.LogOut(false, mLoggedInWithHardwareError, HardwareMonitor,
                (result, logOutData) => callback(result, StateManagerStates.Idle, DateTime.UtcNow));
        }

        bool IPortalStateManager.IsConnectedToService => IsConnectedToService;

        System.Windows.Input.ICommand IPortalStateManager.MenuCommand => MenuCommand;
    }
}
