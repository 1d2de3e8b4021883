/*
 * Opens or closes the drop chute doors; each call hands its outcome to the callback as a
 * ConditionInfo.
 */
using System;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
    public interface IDropChuteDoors : IDisposable
    {
        void OpenChute(Action<ConditionInfo> callback);
        void CloseChute(Action<ConditionInfo> callback);
    }
}
