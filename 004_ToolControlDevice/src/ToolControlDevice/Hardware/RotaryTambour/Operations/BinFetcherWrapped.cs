/*
 * Runs BinFetcher under a "Fetching bin..." PleaseWaitVM and turns its asynchronous result into
 * one callback. FetchTheBin blocks on a ManualResetEvent until BinFetcher's callback stores the
 * result, then calls mCallback after the event is disposed.
 */
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Threading;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    internal class BinFetcherWrapped
    {
        private readonly IDisplayManagerBase mDeviceInfo;
        private readonly Action<ConditionInfo> mCallback;
        private readonly IRotaryTambourController mHardware;
        private readonly BinFetcher.RotaryTambourBin mTargetBin;

        public BinFetcherWrapped(IDisplayManagerBase deviceInfo, IRotaryTambourController hardware, BinFetcher.RotaryTambourBin targetBin, Action<ConditionInfo> callback)
        {
            mDeviceInfo = deviceInfo;
            mHardware = hardware;
            mCallback = callback;
            mTargetBin = targetBin;
        }

        public void Start()
        {
            new PleaseWaitVM(FetchTheBin, "Fetching bin...", mDeviceInfo, ConditionLocations.BIN_FETCHER_WRAPPED_0).Launch();
        }

        private void FetchTheBin()
        {
            ConditionInfo result = null;
            using (var resetEvent = new ManualResetEvent(false))
            {
                new BinFetcher(mDeviceInfo, mHardware, mTargetBin, r =>
                {
                    // Assigned before Set, so the waiting code can read the result once WaitOne
                    // returns.
                    result = r;
                    try
                    {
                        resetEvent.Set();
                    }
                    catch { } // This code happens inside of the cleanup.
                }).Start();

                // WaitOne has no timeout, so this method returns only after BinFetcher invokes its
                // callback.
                resetEvent.WaitOne();
            }

            // Called outside the using block, after the wait; result holds the ConditionInfo that
            // BinFetcher supplied.
            mCallback?.Invoke(result);
        }
    }
}
