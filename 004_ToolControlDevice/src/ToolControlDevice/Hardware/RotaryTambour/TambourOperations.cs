/*
 * Runs tambour operations synchronously: each method starts asynchronous hardware work and blocks
 * the calling thread on a ManualResetEvent until a completion callback signals it.
 * DoorTransactionWaitForResult drives a bin fetch, access and image operation, then returns its
 * condition code together with a callback for saving the captured images later.
 * ReturnToDefaultState sends a single LEDs-off command and returns the board's result.
 * TambourOperationsResult carries the outcome back to the caller.
 */
using System;
using System.Threading;
using Common;
using ToolControl.Database.ChangeLogging;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.RotaryTambour.Commands;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    public class TambourOperationsResult
    {
        public TambourOperationsResult(ConditionCodes result, Action<LogInfo, int> imageSaveCallback)
        {
            Result = result;
            ImageSaveCallback = imageSaveCallback;
        }

        public ConditionCodes Result { get; }
        public Action<LogInfo, int> ImageSaveCallback { get; }
    }


    public static class TambourOperations
    {
        /// <summary>
        /// Blocks until the operation finishes. The diagnostics callback is hooked up only for the
        /// duration of the call and is cleared afterwards.
        /// </summary>
        public static TambourOperationsResult DoorTransactionWaitForResult(int binAddress, IDeviceInfo deviceInfo,
            RotaryTambourHardware hardware,
            FxUserErrorReportingVM diagnosticsHandler, AbstractOverlayBaseVM displayOverlay,
            Action<FxDoorOperationCancelReasons> diagnosticsCallback,
            TambourImageModes imageMode = TambourImageModes.NoImage)
        {//>-------------------------------------------------------

            diagnosticsHandler.ErrorCallback = diagnosticsCallback;
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                ConditionCodes result = ConditionCodes.GeneralFailure;

                BinFetchAccessAndImage op = new BinFetchAccessAndImage(deviceInfo, hardware,
                    new Operations.BinFetcher.RotaryTambourBin(binAddress), finalResult =>
                    {//>-------------
                        // A problem the user reports through the diagnostics handler takes
                        // precedence over the operation's own condition.
                        var userResult = diagnosticsHandler.GetUserReportedError(true);
                        if (userResult != FxDoorOperationCancelReasons.NoError)
                        {
                            result = FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(userResult);
                        }
                        else
                        {
                            result = finalResult.Condition;
                            if (result != ConditionCodes.NoError)
                            {
                                // On an operation failure the error overlay is shown, and the wait
                                // is released only from the overlay's callback, so the method does
                                // not return until that callback runs.
                                ErrorMessageOverlayVM displayVM = new ErrorMessageOverlayVM(finalResult, deviceInfo, () =>
                                {
                                    resetEvent.Set();
                                }, null, null);

                                displayVM.Launch();
                                return;
                            }
                        }

                        try
                        {
                            resetEvent.Set();
                        }
                        catch
                        {
                            // ignored
                        }
                    }, imageMode);//>-------------

                op.Start();
                resetEvent.WaitOne();
                diagnosticsHandler.ErrorCallback = null;
                // The overlay is hard-cancelled after the wait ends, whichever path released it.
                displayOverlay.HardCancel();
                // SaveImagesCallback is handed back rather than run here, which leaves the caller
                // to decide when images are saved and with what log information.
                return new TambourOperationsResult(result, op.SaveImagesCallback);
            }
        }//>-------------------------------------------------------


        public static ConditionCodes ReturnToDefaultState(IDeviceInfo deviceInfo, RotaryTambourHardware hardware)
        {
            // Returns HardwareNotInstalled without sending anything when the hardware, its layer
            // or the rotary controller is missing.
            if (hardware?.HardwareLayer?.RotaryControlInterface == null)
                return ConditionCodes.HardwareNotInstalled;

            Log.Write("Returning tambour to default state");
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                ConditionCodes result = ConditionCodes.GeneralFailure;
                hardware.HardwareLayer.RotaryControlInterface.SendCommandToDevice(new LedsOffCommand((cmdResult, details) =>
                {
                    result = cmdResult;
                    try
                    { resetEvent.Set(); }
                    catch { }
                }));

                // result starts as GeneralFailure, but the wait ends only after the command
                // callback has overwritten it, so the board's own result is what gets returned.
                resetEvent.WaitOne();
                return result;
            }
        }

    }
}
