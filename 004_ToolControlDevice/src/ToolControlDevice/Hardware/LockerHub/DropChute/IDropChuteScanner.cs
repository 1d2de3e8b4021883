using System;

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
    public interface IDropChuteScanner : IDisposable
    {
    }
}
