/*
 * Builds the list of initialization steps for the rotary tambour. The control board initializer is
 * always included, and the web camera initializer is added only when the device parameters enable
 * security cameras.
 */
using System;
using System.Collections.Generic;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    /// <summary>
    /// Top level Hardware Initializer for Rotary Tambour.
    /// </summary>
    internal class Initializer : AbstractHardwareInitializer
    {
        private readonly IRotaryTambourHAL mHal;
        private readonly ToolControlSystem.Wcf.WcfDeviceParameters mDeviceParameters;

        public Initializer(IRotaryTambourHAL hal, ToolControlSystem.Wcf.WcfDeviceParameters deviceParameters)
            : base(ConditionLocations.RotaryTambour_Initializer)
        {
            mHal = hal;
            mDeviceParameters = deviceParameters;
        }

        protected override List<Func<IHardwareInitializer>> GetInitTaskList()
        {
            // The entries are factories rather than instances, so each initializer is created only
            // when its entry is invoked. The control board entry comes first in the list, and the
            // web camera entry, if added, follows it.
            List<Func<IHardwareInitializer>> initList = new List<Func<IHardwareInitializer>>()
            {
                () => new RotaryTambourCbInitializer(mHal),
            };

            if (mDeviceParameters.SecurityCamerasEnabled)
            {
                initList.Add(() => new WebCam.WebCamInitializer(mHal));
            }
            else
            {
                Common.Log.Write("Skipping web cam initialization because SecurityCamerasEnabled is false");
            }

            return initList;
        }
    }
}
