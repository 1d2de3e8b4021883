/*
 * Plugs the CBI board into the base class's serial-port search. For a candidate port, a
 * RotaryTambourControlBoard is built and asked for its version, and the result goes back to the
 * base class to judge that port. A version that comes back without error is stored on the locker
 * hub's hardware layer. Once the base class reports success, the chosen board becomes the hub's
 * door control interface.
 */
using System;
using GuiShared.Device.Hardware.Commands;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.RotaryTambour;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.CbiBoard
{
    //  The locker hub's CBI board: found on a serial port by its version answer, it becomes the hub's door control
    internal class Initializer : AbstractComPortDeviceInitializer
    {
        private readonly ILockerHubHAL mHal;

        public Initializer(ILockerHubHAL hal, FxSetupDisplay setupInfo, int commandTimeoutMillisecs, bool bypassOpenDoorCheck)
        {
            mHal = hal;
        }

        protected override ConditionLocations StartLocation => ConditionLocations.LockerHubFxInit;
        protected override ConditionLocations TestResponseLocation => ConditionLocations.LockerHubFxInit;

        protected override AbstractHardwareCommandExecutor ConstructHardware(string portName)
        {
            // The board for the given port is built from the rotary tambour's control board and
            // serial hardware interface classes.
            return new RotaryTambourControlBoard(new RotaryTambour.HardwareInterface(portName));
        }

        protected override void SendHardwareTestCommand(PortSearchInfo boardInfo, Action<ConditionCodes, PortSearchInfo> callback)
        {
            boardInfo.Board.SendCommandToDevice(new GetVersionCommand((result, response) =>
            {
                if (result == ConditionCodes.NoError)
                {
                    // The version is kept only when the board answered with NoError. The callback
                    // runs in both cases, so the base class always learns the outcome for this
                    // port.
                    mHal.CbiVersion = response;
                }
                callback(result, boardInfo);
            }));
        }

        protected override void OnInitSuccess()
        {
            // mControlBoard is the base class's board for the port that passed the version test.
            mHal.DoorControlInterface = mControlBoard;
        }
    }
}
