using System;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub
{
    //  The locker hub's hardware layer as the main hardware uses it
    public interface ILockerHubHAL : CbiBoard.IHalCbiBoard
    {
        string CbiVersion { get; set; }
        DropChute.IDropChuteDoors DropChuteDoorInterface { get; }
        DropChute.IDropChuteScanner DropChuteScannerInterface { get; }
        void Shutdown(Action<ConditionCodes> callback);
    }
}
