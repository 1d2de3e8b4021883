/*
 * Sequential initializer whose task list comes from the caller and is passed to the base class
 * unchanged.
 */
using System;
using System.Collections.Generic;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware
{
    internal class HardwareInitializerCombined : AbstractHardwareInitializer
    {
        internal HardwareInitializerCombined(List<Func<IHardwareInitializer>> initializers, ConditionLocations location) : base(location)
        {
            mList = initializers;
        }

        protected override List<Func<IHardwareInitializer>> GetInitTaskList()
        {
            // The same list is returned each time; the base copies it into a new queue, so Start
            // does not use up the list.
            return mList;
        }

        readonly List<Func<IHardwareInitializer>> mList;
    }
}
