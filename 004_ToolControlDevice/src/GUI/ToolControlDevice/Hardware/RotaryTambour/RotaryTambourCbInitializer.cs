/*
 * Initializes the rotary tambour control board over a COM port. The base class builds candidate
 * hardware through ConstructHardware, and the version query confirms that a board is answering. On
 * success the board is published to the HAL as its rotary controller.
 */
using System;
using GuiShared.Device.Hardware.Commands;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlSystem.Enums;
using Common;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    internal class RotaryTambourCbInitializer : AbstractComPortDeviceInitializer
    {
        private readonly IRotaryTambourHalInitializer mHal;
        public RotaryTambourCbInitializer(IRotaryTambourHalInitializer hal)
        {
            mHal = hal;
        }

        protected override ConditionLocations StartLocation => ConditionLocations.RotaryTambour_ControlBoard;
        protected override ConditionLocations TestResponseLocation => ConditionLocations.RotaryTambour_ControlBoardName;
        protected override AbstractHardwareCommandExecutor ConstructHardware(string portName)
        {
            return new RotaryTambourControlBoard(new HardwareInterface(portName));
        }

        protected override void SendHardwareTestCommand(PortSearchInfo boardInfo, Action<ConditionCodes, PortSearchInfo> callback)
        {
            // The version string is stored only when the query succeeds, but the callback runs for
            // every result and passes the same boardInfo back.
            boardInfo.Board.SendCommandToDevice(new GetVersionCommand((result, response) =>
            {
                if (result == ConditionCodes.NoError)
                {
                    mHal.BoardVersion = response;
                }
                callback(result, boardInfo);
            }));
        }

        protected override void OnInitSuccess()
        {
            // The as cast yields null if the board kept by the base class does not implement
            // IRotaryTambourController.
            mHal.RotaryControlInterface = mControlBoard as IRotaryTambourController;
        }
    }
}
