using System;
using System.Collections.Generic;
using ToolControlSystem;

namespace ToolControlDevice.Hardware
{
    //  One step of a device's hardware start; it reports its progress and ends with its condition
    public interface IHardwareInitializer
    {
        event Action<string> StatusUpdated;

        void Start(Action<ConditionInfo> callback);
    }

    //  A start that gathers the conditions of the steps it runs
    public interface IHardwareInitializerExpanded : IHardwareInitializer
    {
        List<ConditionInfo> AdditionalConditions { get; }
    }
}
