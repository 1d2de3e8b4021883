/*
 * Moves the tambour to a bin and, only if the move succeeds, runs a DoorTransaction; a failed
 * move, or the door transaction's result, goes back through the single callback.
 */
using GuiShared;
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    internal class BinFetchAndAccess
    {
        private readonly string mDoorOpenDisplayMessage;
        private readonly IDisplayManagerBase mDeviceInfo;
        private readonly Action<ConditionInfo> mCallback;
        private readonly RotaryTambourHardware mHardware;
        private readonly BinFetcher.RotaryTambourBin mTargetBin;

        public BinFetchAndAccess(IDisplayManagerBase deviceInfo, RotaryTambourHardware hardware, BinFetcher.RotaryTambourBin targetBin, Action<ConditionInfo> callback, string doorOpenDisplayMessage = null)
        {
            mDeviceInfo = deviceInfo;
            mHardware = hardware;
            mCallback = callback;
            mTargetBin = targetBin;
            mDoorOpenDisplayMessage = doorOpenDisplayMessage;
        }

        public void Start()
        {
            // The controller is taken as mHardware?.HardwareLayer?.RotaryControlInterface, so a
            // missing hardware object or layer passes null to BinFetcherWrapped.
            new BinFetcherWrapped(mDeviceInfo, mHardware?.HardwareLayer?.RotaryControlInterface, mTargetBin, OnBinFetcherResult).Start();
        }

        private void OnBinFetcherResult(ConditionInfo info)
        {
            if (info.Condition == ConditionCodes.TOOL_CONTROL_SUCCESS)
            {
                // The door display message is passed on unchanged, and is null when the caller
                // gave none.
                new DoorTransaction(mDeviceInfo, mHardware, OnDoorTransactionResult, mDoorOpenDisplayMessage).Start();
            }
            else
            {
                // Tambour failed to move
                mCallback?.Invoke(info);
            }
        }

        private void OnDoorTransactionResult(ConditionInfo info)
        {
            // The door transaction's outcome is reported as it is, whether success or not.
            mCallback?.Invoke(info);
        }
    }
}
