/*
 * Chains an optional bin image, a bin fetch with door access and an optional second image, then
 * reports the access outcome through one callback. Start takes a before image when
 * OriginalBeforeOpen is set, and either branch leads to FetchBinForAccess. BinFetchAndAccess
 * reports to OnBinFetchAndAccessResult, which takes an after image when DataAfterClosed is set
 * before calling back. Each step runs inside ExceptionHelper.ExceptionDisplayHandler with its own
 * location code, and its fallback delegate reports TOOLCONTROL_UNIVERSAL_OPERATION_TIMED_OUT at
 * that location. The captured images stay in fields until SaveImagesCallback writes them.
 */
using ToolControl.Database.ChangeLogging;
using ToolControlSystem;
using System;
using System.Windows.Media.Imaging;
using ToolControlSystem.Enums;
using GuiShared;


namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    internal class BinFetchAccessAndImage
    {
        private readonly string mDoorOpenDisplayMessage;
        private readonly IDeviceInfo mDeviceInfo;
        private readonly Action<ConditionInfo> mCallback;
        private readonly RotaryTambourHardware mHardware;
        private readonly BinFetcher.RotaryTambourBin mTargetBin;
        private readonly TambourImageModes mImageOptions;
        /// <summary>
        /// Filled by OnBeforeImageResult; stays null when no before image was requested.
        /// </summary>
        private BitmapSource mBeforeOpenImage;
        private BitmapSource mAfterOpenImage;
        /// <summary>
        /// Holds the fetch-and-access outcome while the after image is taken, so OnAfterImageResult
        /// can report it.
        /// </summary>
        private ConditionInfo mAccessResult;

        public BinFetchAccessAndImage(IDeviceInfo deviceInfo, RotaryTambourHardware hardware, BinFetcher.RotaryTambourBin targetBin, Action<ConditionInfo> callback, TambourImageModes imageOptions, string doorOpenDisplayMessage = null)
        {
            mDeviceInfo = deviceInfo;
            mHardware = hardware;
            mCallback = callback;
            mTargetBin = targetBin;
            mImageOptions = imageOptions;
            mDoorOpenDisplayMessage = doorOpenDisplayMessage;
        }

        public void Start()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BIN_FETCH_ACCESS_AND_IMAGE_0, mDeviceInfo, () =>
            {
                if (mImageOptions.HasFlag(TambourImageModes.OriginalBeforeOpen))
                {
                    // Get the image of the bin, then wait for Image to be ready
                    new BinImager(mDeviceInfo, mHardware, mTargetBin, OnBeforeImageResult).Start();
                }
                else
                {
                    FetchBinForAccess();
                }
            }, () => { mCallback?.Invoke(new ConditionInfo(ConditionCodes.TOOLCONTROL_UNIVERSAL_OPERATION_TIMED_OUT, ConditionLocations.BIN_FETCH_ACCESS_AND_IMAGE_0)); });
        }

        private void OnBeforeImageResult(ConditionInfo result, BitmapSource source)
        {
            // The imaging result code is not examined; the fetch goes ahead whatever it reports.
            mBeforeOpenImage = source;
            FetchBinForAccess();
        }

        private void FetchBinForAccess()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BIN_FETCH_ACCESS_AND_IMAGE_1, mDeviceInfo, () =>
            {
                new BinFetchAndAccess(mDeviceInfo, mHardware, mTargetBin, OnBinFetchAndAccessResult, mDoorOpenDisplayMessage).Start();
            }, () => { mCallback?.Invoke(new ConditionInfo(ConditionCodes.TOOLCONTROL_UNIVERSAL_OPERATION_TIMED_OUT, ConditionLocations.BIN_FETCH_ACCESS_AND_IMAGE_1)); });
        }

        private void OnBinFetchAndAccessResult(ConditionInfo info)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BIN_FETCH_ACCESS_AND_IMAGE_2, mDeviceInfo, () =>
            {
                if (mImageOptions.HasFlag(TambourImageModes.DataAfterClosed))
                {
                    // Stored before BinImager starts because OnAfterImageResult reports this
                    // value, not the image result.
                    mAccessResult = info;
                    new BinImager(mDeviceInfo, mHardware, mTargetBin, OnAfterImageResult).Start();
                }
                else
                {
                    // Without an after image the access outcome is reported directly, and
                    // mAccessResult stays unset.
                    mCallback?.Invoke(info);
                }
            }, () => { mCallback?.Invoke(new ConditionInfo(ConditionCodes.TOOLCONTROL_UNIVERSAL_OPERATION_TIMED_OUT, ConditionLocations.BIN_FETCH_ACCESS_AND_IMAGE_2)); });
        }

        private void OnAfterImageResult(ConditionInfo result, BitmapSource source)
        {
            mAfterOpenImage = source;
            // The caller receives the access outcome; the image is kept only for
            // SaveImagesCallback.
            mCallback?.Invoke(mAccessResult);            
        }

        public void SaveImagesCallback(LogInfo logInfo, int toolId)
        {
            try
            {
                // A tool id of 100000 or more saves both images, stamped with the log entry's
                // time. A lower id skips saving and logs that only if an image was captured.
                if (toolId >= 100_000) // Only save files for non-local tool ids (same as are getting transferred)
                {
                    if (mBeforeOpenImage != null)
                    {
                        TambourImageSaver.SaveImage(mBeforeOpenImage, toolId, TambourImageModes.OriginalBeforeOpen, mDeviceInfo, logInfo.LogTime, 75, null, true);
                    }
                    if (mAfterOpenImage != null)
                    {
                        TambourImageSaver.SaveImage(mAfterOpenImage, toolId, TambourImageModes.DataAfterClosed, mDeviceInfo, logInfo.LogTime, 75, null, true);
                    }
                }
                else if (mBeforeOpenImage != null || mAfterOpenImage != null)
                {
                    Common.Log.Write($"Skipping image save for toolId {toolId} since it is a local tool id");
                }
            }
            catch (Exception e)
            {
                // Save failures are logged and never propagate to the caller.
                Common.Log.Write(e);
            }
        }
    }
}
