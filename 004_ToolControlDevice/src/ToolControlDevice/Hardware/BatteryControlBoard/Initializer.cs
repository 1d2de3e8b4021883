/*
 * Connects to a StandInBatteryControlBoard over an in-process CommandExchangePair and then checks
 * that the board answers a door status request before handing its providers to the hardware layer.
 * CreateConnection attaches the StandInBatteryControlBoard to the right side of the pair and a
 * BatteryControlHW to the left side, and returns the left side as the connection. Once the base
 * class reports the link connected, OnConnected completes the start through Finish, which disposes
 * the board whenever the result is not Success.
 */
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryControlBoard;
using GuiShared.Device.Hardware.Commands;
using ToolControlDevice.Hardware.BaseClasses;
using ToolControlDevice.Stubs;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    //  Starts a locker's battery-control board (here its stand-in, on the far side of an in-process link): connects, then
    //  asks for the door's state; the hardware layer gets the board's batteries, door and system power
    public class Initializer : AbstractLockBoardInitializer
    {
        private readonly ILockerHalBatteryControlBoard mHal;
        private readonly FirmwareVersions mVersions;
        private readonly BatteryControlConfig mConfig;
        private BatteryControlHW mBoard;

        public Initializer(ILockerHalBatteryControlBoard hal, FirmwareVersions versions, int config)
        {
            mHal = hal;
            mVersions = versions;
            // The integer configuration is cast straight to the BatteryControlConfig enum; nothing
            // here checks its range.
            mConfig = (BatteryControlConfig)config;
        }

        /// <summary>
        /// This reads the name that CreateConnection writes into the shared FirmwareVersions, so it
        /// is only set after the connection has been created.
        /// </summary>
        protected override string BoardName => mVersions.BatteryControlBoard;
        protected override ConditionLocations Location => ConditionLocations.HWAbstractionException;

        protected override ICommandExchanger CreateConnection()
        {
            var link = new CommandExchangePair();
            new StandInBatteryControlBoard(link.RightSide);
            // Records the board's name in the shared FirmwareVersions, whose LogInfo prints it
            // next to the application version.
            mVersions.BatteryControlBoard = nameof(StandInBatteryControlBoard);
            // mBoard must exist before OnConnected and Finish run, because both of them use it.
            mBoard = new BatteryControlHW(link.LeftSide, mConfig);
            return link.LeftSide;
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
                // The providers reach the hardware layer only after the door request succeeded, so
                // a failed request leaves the layer's interfaces unchanged.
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
                // Only a failed start disposes the board. After a successful start it stays alive
                // as the hardware layer's battery, door and system power interfaces.
                mBoard.Dispose();
            }
            base.Finish(result);
        }
    }
}
