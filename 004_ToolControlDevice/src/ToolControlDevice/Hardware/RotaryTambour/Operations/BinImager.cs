/*
 * Images one tambour bin in a callback chain. Start checks the hardware, target bin and camera,
 * then turns the LEDs on. The LED reply fetches the bin, the fetch reply arms the camera, and the
 * camera's image reaches the caller's callback. Each step runs inside
 * ExceptionHelper.ExceptionDisplayHandler, whose second delegate reports a timed-out condition
 * (or, after the fetch, a null image) instead of letting the chain stall.
 */
using GuiShared;
using System;
using System.Windows.Media.Imaging;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    internal class BinImager
    {
        private const int IMAGE_OFFSET_HEIGHT_INCHES_FROM_BOTTOM = 8; // Fudge factor so the bin shows up on the bottom
        private readonly IDisplayManagerBase mDeviceInfo;
        /// <summary>
        /// Receives the result of every exit path, with a null image on each failure.
        /// </summary>
        private readonly Action<ConditionInfo, BitmapSource> mCallback;
        private readonly RotaryTambourHardware mHardware;
        private readonly BinFetcher.RotaryTambourBin mTargetBin;

        public BinImager(IDisplayManagerBase deviceInfo, RotaryTambourHardware hardware, BinFetcher.RotaryTambourBin targetBin, Action<ConditionInfo, BitmapSource> callback)
        {
            mDeviceInfo = deviceInfo;
            mHardware = hardware;
            mCallback = callback;
            mTargetBin = targetBin;
        }

        /// <summary>
        /// Returns once the LED command is sent; the result arrives later through mCallback.
        /// </summary>
        public void Start()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BIN_IMAGER_0, mDeviceInfo, () =>
            {
                if (mHardware == null)
                {
                    mCallback?.Invoke(new ConditionInfo(ConditionCodes.HARDWARE_COMMAND_FAILED, ConditionLocations.BIN_IMAGER_0), null);
                    return;
                }

                if (mTargetBin == null)
                {
                    mCallback?.Invoke(new ConditionInfo(ConditionCodes.MISSING_OR_INVALID_DATA, ConditionLocations.BIN_IMAGER_0, "target bin"), null);
                    return;
                }

                // Checked here so the missing camera is reported before any hardware moves, not
                // after the fetch when the image callback is registered.
                if (mHardware.HardwareLayer?.WebCameraInterface == null)
                {
                    mCallback?.Invoke(new ConditionInfo(ConditionCodes.HARDWARE_COMMAND_FAILED, ConditionLocations.BIN_IMAGER_0, "no camera interface"), null);
                    return;
                }

                ((IRotaryTambourHalInitializer)mHardware.HardwareLayer).RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(OnLedOnResult));
            }, () => { Completed(new ConditionInfo(ConditionCodes.TOOLCONTROL_UNIVERSAL_OPERATION_TIMED_OUT, ConditionLocations.BIN_IMAGER_0), null); });
        }

        private void Completed(ConditionInfo result, BitmapSource image)
        {
            mCallback?.Invoke(result, image);
        }

        private void OnLedOnResult(ConditionCodes result, string status)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BIN_IMAGER_3, mDeviceInfo, () =>
            {
                // Builds a new bin from the target's stack, column and shelf height, so mTargetBin
                // is not passed to the fetcher.
                var binToFetch = new BinFetcher.RotaryTambourBin(mTargetBin.Stack, mTargetBin.Column, mTargetBin.ShelfHeight, 1);

                new BinFetcherWrapped(mDeviceInfo, mHardware?.HardwareLayer?.RotaryControlInterface, binToFetch, OnBinFetcherResult).Start();
            }, () => { Completed(new ConditionInfo(ConditionCodes.TOOLCONTROL_UNIVERSAL_OPERATION_TIMED_OUT, ConditionLocations.BIN_IMAGER_3), null); });
        }

        private void OnBinFetcherResult(ConditionInfo info)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BIN_IMAGER_1, mDeviceInfo, () =>
            {
                // A failed fetch passes the fetcher's own ConditionInfo through, so the caller
                // sees why the tambour did not move.
                if (info.Condition != ConditionCodes.TOOL_CONTROL_SUCCESS)
                {
                    // Tambour failed to move
                    Completed(info, null);
                    return;
                }
                // Sets the camera to call OnImageAcquired when its image is ready, which closes
                // the chain.
                mHardware.HardwareLayer.WebCameraInterface.SetImageReadyCallback(OnImageAcquired);
            }, () => { OnImageAcquired(null); });
        }

        /// <summary>
        /// Reports success even when source is null, as on the fetch-step fallback.
        /// </summary>
        private void OnImageAcquired(BitmapSource source)
        {
            Completed(new ConditionInfo(ConditionCodes.TOOL_CONTROL_SUCCESS, ConditionLocations.BIN_IMAGER_2), source);
        }
    }
}
