using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub
{
    //  The locker hub's hardware layer as the main hardware uses it
    public interface ILockerHubHAL : CbiBoard.IHalCbiBoard
    {
        string CbiVersion { get; set; }
        void Shutdown(Action<ConditionCodes> callback);
    }
}
