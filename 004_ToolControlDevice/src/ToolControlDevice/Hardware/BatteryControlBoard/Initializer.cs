using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryControlBoard;
using GuiShared.Device.Hardware.Commands;
using ToolControlDevice.Hardware.BaseClasses;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi;
using ToolControlSystem.Enums;
using HardwareInterface = ToolControlDevice.Hardware.LockBoard_PI.HardwareInterface;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    //  Starts a locker's battery-control board through the lock board program on this machine: connects, then asks for
    //  the door's state; the hardware layer gets the board's batteries, door and system power
    public class Initializer : AbstractLockBoardInitializer
    {
        private const string LOCK_BOARD_ADDRESS = "localhost";

        private readonly ILockerHalBatteryControlBoard mHal;
        private readonly FirmwareVersions mVersions;
        private readonly BatteryControlConfig mConfig;
        private BatteryControlHW mBoard;

        public Initializer(ILockerHalBatteryControlBoard hal, FirmwareVersions versions, int config)
        {
            mHal = hal;
            mVersions = versions;
            mConfig = (BatteryControlConfig)config;
        }

        protected override string BoardName => mVersions.BatteryControlBoard;
        protected override ConditionLocations Location => ConditionLocations.HWAbstractionException;

        protected override ICommandExchanger CreateConnection()
        {
            var port = new LockBoardSettings().Port;
            mVersions.BatteryControlBoard = $"{LOCK_BOARD_ADDRESS}:{port}";
            var connection = new HardwareInterface(LOCK_BOARD_ADDRESS, port);
            mBoard = new BatteryControlHW(connection, mConfig);
            return connection;
        }

        //------------------------------------------------------------------------------------------
        protected override void OnConnected()
        {
            mBoard.DoorStatusProvider.DoorStatusRequest(result =>
            {
                if (result != CommandResults.Success)
                {
                    Finish(ConditionCodes.HardwareCommandFailed);
                    return;
                }
                mHal.BatteryStatusInterface = mBoard.BatteryStatusProvider;
                mHal.DoorStatusInterface = mBoard.DoorStatusProvider;
                mHal.SystemPowerControllerInterface = mBoard;
                Finish(ConditionCodes.Success);
            });
        }

        //------------------------------------------------------------------------------------------
        protected override void Finish(ConditionCodes result)
        {
            if (result != ConditionCodes.Success)
            {
                mBoard.Dispose();
            }
            base.Finish(result);
        }
    }
}
