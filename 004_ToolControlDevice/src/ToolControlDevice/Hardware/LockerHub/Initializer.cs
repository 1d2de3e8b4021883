/*
 * Runs two hardware initialization steps as one: the locker hub module setup, then the CBI board
 * on the hub's hardware layer. Both steps are given as factories, so mHw.HardwareLayer and
 * mHw.FxSetup are read when the board step is built rather than when the list is made.
 */
using System;
using System.Collections.Generic;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub
{
    //  The locker hub's hardware: its module setup from the preferences file, then its CBI board
    internal class Initializer : AbstractHardwareInitializer
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly ILockerHubMainHw mHw;

        public Initializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw)
            : base(ConditionLocations.LockerHubFxInit)
        {
            mDeviceInfo = deviceInfo;
            mHw = hw;
        }

        protected override List<Func<IHardwareInitializer>> GetInitTaskList()
        {
            return new List<Func<IHardwareInitializer>>()
            {
                () => new InitializerFxSetup(mDeviceInfo, mHw),
                () => new CbiBoard.Initializer(mHw.HardwareLayer, mHw.FxSetup, 150, false)
            };
        }
    }
}
