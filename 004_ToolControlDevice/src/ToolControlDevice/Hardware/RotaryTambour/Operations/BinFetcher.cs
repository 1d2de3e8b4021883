/*
 * Moves a rotary tambour to present one bin. It converts the bin's shelf height and bin height
 * from inches to tambour counts, checks the counts against the allowed range, and sends a
 * FetchBinCommand whose reply arrives in OnFetchBinCommandResult. If the device reports a
 * CalibrationError, a Calibrator is run once, and the fetch is resent after a successful
 * calibration; any other result, or a calibration error after that retry, goes to the caller's
 * callback. Each entry point and device callback runs inside
 * ExceptionHelper.ExceptionDisplayHandler, whose fallback delegate reports ImplementationError
 * through the same callback. RotaryTambourBin holds the stack, column and heights of the target
 * bin.
 */
using System;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;

using ToolControlDevice.Hardware.RotaryTambour.Commands;

using ToolControlHardware.Communication.Commands;

using ToolControlSystem;
using ToolControlSystem.Enums;


namespace ToolControlDevice.Hardware.RotaryTambour.Operations;

internal class BinFetcher
{
    private readonly IDisplayManagerBase mDeviceInfo;
    private readonly Action<ConditionInfo> mCallback;

    private readonly IRotaryTambourController mHardware;
    private readonly RotaryTambourBin mTargetBin;
    /// <summary>
    /// Set once the calibrator has reported back, so a CalibrationError on the resent fetch is
    /// passed to the callback instead of starting another calibration cycle.
    /// </summary>
    private bool mCalibrationAttempted;

    /// <summary>
    /// Counts are linear in inches: count = 50 + round(27.8833 × inches). A combined shelf and bin
    /// height of 60 gives 50 + round(1672.998) = 1723, the upper limit below.
    /// </summary>
    private const double TAMBOUR_COUNTS_PER_INCH = 27.8833;
    private const int TAMBOUR_BASE_OFFSET = 50;
    private const int TAMBOUR_MAX_OFFSET = 1723;

    public BinFetcher(IDisplayManagerBase deviceInfo, IRotaryTambourController hardware, RotaryTambourBin targetBin,
                      Action<ConditionInfo> callback)
    {
        mDeviceInfo = deviceInfo;
        mHardware = hardware;
        mCallback = callback;
        mTargetBin = targetBin;
    }

    /// <summary>
    /// Validates the inputs and then sends the fetch. A null hardware interface or bin is reported
    /// through the callback rather than thrown, and nothing is sent.
    /// </summary>
    public void Start()
    {
        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourBinFetcherStart, mDeviceInfo, () =>
        {
            if(mHardware == null)
            {
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.NullHardwareInterface, ConditionLocations.RotaryTambourBinFetcherStart));
                return;
            }

            if(mTargetBin == null)
            {
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.InvalidInputParameter, ConditionLocations.RotaryTambourBinFetcherStart,
                "target bin"));
                return;
            }

            this.SendFetchCommand();
            
        }, () =>
        {
            Completed(new ConditionInfo(ConditionCodes.ImplementationError, ConditionLocations.RotaryTambourBinFetcherStart));
        });
    }

    private void Completed(ConditionInfo result)
    {
        this.mCallback?.Invoke(result);
    }

    private void SendFetchCommand()
    {
        // Worked example: ShelfHeight 10 and BinHeight 5 give topOffset 50 + round(278.833) = 329
        // and bottomOffset 50 + round(418.2495) = 468.
        int topOffset = BinFetcher.TambourInchesToCount(this.mTargetBin.ShelfHeight);
        int bottomOffset = BinFetcher.TambourInchesToCount(this.mTargetBin.ShelfHeight + this.mTargetBin.BinHeight);

        // Only a negative ShelfHeight can fall below the base offset, since zero inches maps to
        // exactly 50. These throws leave before any command is sent and are raised inside the
        // ExceptionDisplayHandler of whichever caller invoked this method.
        if (topOffset < TAMBOUR_BASE_OFFSET)
        {
            throw new ToolControlException(new ConditionInfo(ConditionCodes.ArgumentError, ConditionLocations.RotaryTambourBinFetcherSendFetchCommand,
                $"lower tambour value {topOffset} outside range"));
        }

        // A sum above 60 inches exceeds the limit; for example, 61 gives 50 + round(1700.88) =
        // 1751.
        if (bottomOffset > TAMBOUR_MAX_OFFSET)
        {
            throw new ToolControlException(new ConditionInfo(ConditionCodes.ArgumentError, ConditionLocations.RotaryTambourBinFetcherSendFetchCommand,
                $"upper tambour value {bottomOffset} outside range"));
        }

        // Catches a zero or negative BinHeight; with BinHeight 0 both offsets are equal.
        if (topOffset >= bottomOffset)
        {
            throw new ToolControlException(new ConditionInfo(ConditionCodes.ArgumentError, ConditionLocations.RotaryTambourBinFetcherSendFetchCommand,
                $"lower tambour value {topOffset} above upper tambour value {bottomOffset}"));
        }

        // The larger count is passed before the smaller one, and the device's reply is routed to
        // OnFetchBinCommandResult.
        mHardware.SendCommandToDevice(new FetchBinCommand(this.OnFetchBinCommandResult,
                                                          mTargetBin.Stack,
                                                          mTargetBin.Column,
                                                          bottomOffset,
                                                          topOffset));
    }

    private void OnFetchBinCommandResult(ConditionCodes result, string status)
    {
        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourBinFetcherFetchBinResult, mDeviceInfo,
        () =>
        {
            // The first CalibrationError starts a calibration of only the modes the status query
            // reports as needed. Completion is deferred to OnCalibratorComplete, so the callback
            // is not invoked here in that case.
            if (result == ConditionCodes.CalibrationError && !mCalibrationAttempted)
            {
                const bool forceAllCalSteps = false;

                new Calibrator(mDeviceInfo, mHardware, this.OnCalibratorComplete, forceAllCalSteps).Start();
                return;
            }

            // successful fetch or else a condition that we can't handle
            Completed(new ConditionInfo(result, ConditionLocations.RotaryTambourBinFetcherFetchBinResult, status));
        }, () => 
        {
            Completed(new ConditionInfo(ConditionCodes.ImplementationError, ConditionLocations.RotaryTambourBinFetcherFetchBinResult));
        });
    }

    private void OnCalibratorComplete(ConditionInfo info)
    {
        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourBinFetcherCalibratorResult, mDeviceInfo,
        () =>
        {
            // Set before the resend, so the resent fetch gets no further calibration attempt,
            // whatever it returns.
            mCalibrationAttempted = true;

            // Calibrator signals success with ConditionCodes.None once its queue of steps empties;
            // any other condition is passed on unchanged.
            if (info.Condition == ConditionCodes.None) // success
            {
                SendFetchCommand();
            }
            else  // calibration error
            {
                Completed(info);
            }

        }, () =>
        {
            Completed(new ConditionInfo(ConditionCodes.ImplementationError, ConditionLocations.RotaryTambourBinFetcherCalibratorResult));
        });
    }

    /// <summary>
    /// Inverse of TambourInchesToCount, without rounding: 329 counts gives 279 / 27.8833 ≈ 10.006
    /// inches. Counts outside 50..1723 throw.
    /// </summary>
    public static double TambourCountsToInches(int counts)
    {
        if (counts < TAMBOUR_BASE_OFFSET || counts > TAMBOUR_MAX_OFFSET)
        {
            throw new ArgumentOutOfRangeException();
        }

        return (double)(counts - BinFetcher.TAMBOUR_BASE_OFFSET) / BinFetcher.TAMBOUR_COUNTS_PER_INCH;
    }

    /// <summary>
    /// No range check here; SendFetchCommand compares the result with the limits. Math.Round rounds
    /// exact halves to the nearest even number.
    /// </summary>
    public static int TambourInchesToCount(double inches)
    {
        return BinFetcher.TAMBOUR_BASE_OFFSET + (int)System.Math.Round(BinFetcher.TAMBOUR_COUNTS_PER_INCH * inches);
    }

    internal class RotaryTambourBin
    {
        public int Stack { get; }
        public int Column { get; }
        public int ShelfHeight { get; }
        public int BinHeight { get; }

        /// <summary>
        /// Splits a packed compartment address into its four parts using
        /// WcfCompartment.DecodeTambourAddress.
        /// </summary>
        public RotaryTambourBin(int compartmentAddress)
        {
            (int stackNum, int columnNum, int shelfHeight, int binHeight) = ToolControlSystem.Wcf.WcfCompartment.DecodeTambourAddress(compartmentAddress);

            this.Stack = stackNum;
            this.Column = columnNum;
            this.ShelfHeight = shelfHeight;
            this.BinHeight = binHeight;
        }

        public RotaryTambourBin(int stack, int column, int shelfHeight, int binHeight)
        {
            this.Stack = stack;
            this.Column = column;
            this.ShelfHeight = shelfHeight;
            this.BinHeight = binHeight;
        }

        /// <summary>
        /// Stack 0 accepts columns 1–3 and 10–15, and any other stack up to 3 accepts columns 1–8.
        /// In both cases ShelfHeight + BinHeight must not exceed 60, which matches the largest sum
        /// SendFetchCommand accepts. Example: stack 0 column 5 is rejected, while stack 2 column 5
        /// with heights 40 and 20 is accepted.
        /// </summary>
        public bool IsValidAddress()
        {
            const int MAX_COLUMN_ADDR = 15;
            const int MAX_STACK_ADDR = 3;
            if (Stack == 0)
            {
                const int MAX_STACK_0_COL = 3;  // this is the only rotary that goes directly to vending as opposed to locked up
                const int MIN_STACK0_COL = 10;
                if (Column < 1 || Column > MAX_COLUMN_ADDR ||
                    (Column > MAX_STACK_0_COL && Column < MIN_STACK0_COL))
                {
                    return false;
                }
            }
            else
            {
                if (Stack > MAX_STACK_ADDR)
                {
                    return false;
                }
                if (Column < 1 || Column > 8)
                {
                    return false;
                }
            }

            const int MAX_BIN1_7_ROW = 60;
            if (ShelfHeight + BinHeight > MAX_BIN1_7_ROW)
            {
                return false;
            }

            return true;
        }
    }
}
