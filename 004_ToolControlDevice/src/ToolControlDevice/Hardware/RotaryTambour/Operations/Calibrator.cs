/*
 * Calibrates the rotary tambour's motors while a please-wait overlay covers the screen. Start
 * either queues every CalibrateModes value, or first sends GetStatusAllCommand and queues only the
 * modes the status reply does not mark as done. The modes are then sent one CalibrateCommand at a
 * time, and each reply in OnCalStepResult triggers the next through StartNextCalStep.
 * mLastOperationFailed gives the status query and each step one retry, and Completed removes the
 * overlay and hands the result to the callback, with ConditionCodes.None meaning every queued step
 * succeeded.
 */
using System;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;

using ToolControlDevice.Hardware.RotaryTambour.Commands;

using ToolControlHardware.Communication.Commands;

using ToolControlSystem;
using ToolControlSystem.Enums;

using Common;

using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations;

internal class Calibrator
{
    private IDisplayManagerBase mDeviceInfo;
    private Action<ConditionInfo> mCallback;
    private AbstractOverlayBaseVM mBackgroundOverlay;
    private readonly IRotaryTambourController mHardware;
    /// <summary>
    /// Filled in Start or OnStatusResponse in ascending enum order and drained by StartNextCalStep.
    /// </summary>
    private Queue<CalibrateCommand.CalibrateModes> mRequiredCalibrateModes;
    /// <summary>
    /// The mode last sent, kept so that a failed step can be resent and named in the error.
    /// </summary>
    private CalibrateCommand.CalibrateModes mCurrentMode;
    /// <summary>
    /// Starts false and is cleared after each success, so the status query and each step may fail
    /// once before the failure is reported.
    /// </summary>
    private bool mLastOperationFailed;
    private readonly bool mForceAllCalSteps;

    public Calibrator(IDisplayManagerBase deviceInfo, IRotaryTambourController hardware, Action<ConditionInfo> callback, bool forceAllCalSteps = false)
    {
        mDeviceInfo = deviceInfo;
        mHardware = hardware;
        mCallback = callback;
        this.mForceAllCalSteps = forceAllCalSteps;
    }

    public void Start()
    {
        // A null hardware interface is reported straight to the callback before any overlay
        // exists.
        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourCalibratorStart, mDeviceInfo,
        () =>
        {
            if (mHardware == null)
            {
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.NullHardwareInterface, ConditionLocations.RotaryTambourCalibratorStart));
                return;
            }

            mBackgroundOverlay = PleaseWaitVM.PleaseWaitBackgroundCover("Calibrating motors...", mDeviceInfo);

            if (mForceAllCalSteps)
            {
                // Forced mode runs every enum value in ascending order without querying the
                // device.
                mRequiredCalibrateModes = new Queue<CalibrateCommand.CalibrateModes>(((CalibrateCommand.CalibrateModes[])Enum.GetValues(typeof(CalibrateCommand.CalibrateModes))).OrderBy(x => x));
                this.StartNextCalStep();
            }
            else
            {
                this.GetStatus();
            }

        }, () =>
        {
            Completed(new ConditionInfo(ConditionCodes.ImplementationError, ConditionLocations.RotaryTambourCalibratorStart));
        });
    }

    private void Completed(ConditionInfo result)
    {
        // The overlay is cancelled with OverlayFinishTypes.Success whatever the result; it is null
        // if Start never created it.
        mBackgroundOverlay?.HardCancel(OverlayFinishTypes.Success);

        mCallback?.Invoke(result);
    }

    private void GetStatus()
    {
        mHardware.SendCommandToDevice(new GetStatusAllCommand(this.OnStatusResponse));
    }

    private void OnStatusResponse(ConditionCodes result, string status)
    {
        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourCalibratorStatusResponse, mDeviceInfo,
        () =>
        {
            if (result == ConditionCodes.None)  // successful status query
            {
                this.mLastOperationFailed = false;
                this.mRequiredCalibrateModes = new Queue<CalibrateCommand.CalibrateModes>(GetRequiredCalibrateModesFromStatusResponse(status));

                this.StartNextCalStep();
            }
            else   // status didn't work
            {
                // A second consecutive status failure ends calibration with the device's code,
                // while the first one resends GetStatusAllCommand.
                if (this.mLastOperationFailed)
                {
                    Completed(new ConditionInfo(result, ConditionLocations.RotaryTambourCalibratorStatusResponse));
                }
                else
                {
                    this.mLastOperationFailed = true;
                    GetStatus();  // one retry
                }
            }
        }, () =>
        {
            Completed(new ConditionInfo(ConditionCodes.ImplementationError, ConditionLocations.RotaryTambourCalibratorStatusResponse));
        });
    }

    /// <summary>
    /// Begins with every mode and removes those whose status line contains "c1", choosing the mode
    /// by the line's first character: L for Stacks, S for Columns, T followed by U for
    /// UpperTambour, and any other T line for LowerTambour. Lines without "c1" leave their mode in
    /// the list, and an unrecognised first character is only logged. Example: "TU c1\nTL c0" leaves
    /// every mode but UpperTambour.
    /// </summary>
    internal static List<CalibrateCommand.CalibrateModes> GetRequiredCalibrateModesFromStatusResponse(string statusResponse)
    {
        List<CalibrateCommand.CalibrateModes> modes = Enum.GetValues(typeof(CalibrateCommand.CalibrateModes)).Cast<CalibrateCommand.CalibrateModes>().ToList();

        foreach (string status in statusResponse.Split('\n').ToList())
        {
            if (status.Contains("c1"))
            {
                switch (status[0])
                {
                    case 'L':
                        modes.Remove(CalibrateCommand.CalibrateModes.Stacks);
                        break;
                    case 'S':
                        modes.Remove(CalibrateCommand.CalibrateModes.Columns);
                        break;
                    case 'T':
                        // A T line always has a second character here, because it also contains
                        // "c1".
                        if (status[1] == 'U')
                        {
                            modes.Remove(CalibrateCommand.CalibrateModes.UpperTambour);
                        }
                        else
                        {
                            modes.Remove(CalibrateCommand.CalibrateModes.LowerTambour);
                        }
                        break;
                    default:
                        Log.Write(Log.Type.ERROR, "Unexpected line format " + status);
                        break;
                }
            }
        }

        // Distinct and OrderBy make the queue follow enum value order, the same order the forced
        // path uses.
        return modes.Distinct().OrderBy(x => x).ToList();
    }

    private void StartNextCalStep()
    {
        // An empty queue, including one from a status reply that marks every mode done, completes
        // with ConditionCodes.None without sending any command.
        if (mRequiredCalibrateModes.Count > 0)
        {
            mCurrentMode = this.mRequiredCalibrateModes.Dequeue();
            mHardware.SendCommandToDevice(new CalibrateCommand(mCurrentMode, this.OnCalStepResult));
        }
        else
        {
            Completed(new ConditionInfo(ConditionCodes.None, ConditionLocations.RotaryTambourCalibratorStartNextCalStep));
        }
    }

    private void OnCalStepResult(ConditionCodes result, string status)
    {
        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourCalibratorCalStepResult, mDeviceInfo,
        () =>
        {
            if (result == ConditionCodes.None)  // successful cal cycle
            {
                mLastOperationFailed = false;
                StartNextCalStep();
            }
            else if (result == ConditionCodes.CalibrationError)
            {
                // Only CalibrationError is retried: the same mode is resent once, and a second
                // consecutive failure reports the mode's name.
                if (this.mLastOperationFailed)
                {
                    Completed(new ConditionInfo(ConditionCodes.CalibrationError, ConditionLocations.RotaryTambourCalibratorCalStepResult,
                        this.mCurrentMode.ToString()));
                }
                else
                {
                    this.mLastOperationFailed = true;
                    this.mHardware.SendCommandToDevice(new CalibrateCommand(this.mCurrentMode, this.OnCalStepResult));  // one retry
                }
            }
            else  // an error we can't recover from here
            {
                // Other codes end calibration at once, with the mode and the device's status text
                // in the message.
                Completed(new ConditionInfo(result, ConditionLocations.RotaryTambourCalibratorCalStepResult, $"{mCurrentMode}: {status}"));
            }


        }, () =>
        {
            Completed(new ConditionInfo(ConditionCodes.ImplementationError, ConditionLocations.RotaryTambourCalibratorCalStepResult));
        });
    }
}
