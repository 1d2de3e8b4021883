using System;

using GuiShared;
using GuiShared.ViewModels;

using ToolControlHardware.Communication.Commands;

using ToolControlSystem;
using ToolControlSystem.Enums;

using ToolControlDevice.Hardware.RotaryTambour.Commands;


namespace ToolControlDevice.Hardware.RotaryTambour.Operations;

/// <summary>
/// <para>
/// This class provides async EXCEPTION SAFE transactions for opening door and optionally displaying a pleaseWait overlay. 
/// </para>
/// <para>
/// This class assumes that all commands to operable objects are NOT async and throw an exception if the commands fail in any way
/// </para>
/// </summary>
internal class DoorTransaction
{
    // inputs
    private readonly IDisplayManagerBase mInfo;
    private readonly RotaryTambourHardware mHardware;
    private AbstractOverlayBaseVM mBackgroundOverlay;

    // operations
    private readonly string mDisplayMessage;
    private Action<ConditionInfo> mCallback;

    /// <summary>
    /// This holds the controller that was subscribed to, so Completed can unsubscribe from the same
    /// instance.
    /// </summary>
    private OpenAndCloseDoorMonitor mDoorController;
    internal DoorTransaction(IDisplayManagerBase info, RotaryTambourHardware hardware, Action<ConditionInfo> callback, string displayMessage = null)
    {
        this.mInfo = info;
        this.mHardware = hardware;
        this.mCallback = callback;
        this.mDisplayMessage = displayMessage;
    }

    /// <summary>
    /// Handlers are attached before OpenDoor, so a state change raised during OpenDoor is not
    /// missed.
    /// </summary>
    public void Start()
    {
        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourDoorTransactionStart, mInfo,
        () =>
        {
            this.mDoorController = mHardware.DoorController;
            this.mDoorController.DoorStateChangedEvent += this.OnDoorMonitorStateChanged;
            this.mDoorController.HardwareErrorEvent += this.OnDoorMonitorHardwareError;
            this.mDoorController.OpenDoor();

        }, () =>
        {
            Completed(new ConditionInfo(ConditionCodes.ImplementationError, ConditionLocations.RotaryTambourDoorTransactionStart));
        });
    }

    /// <summary>
    /// On open, the overlay is shown only when a message was given, and the LEDs are turned on. On
    /// close, the LEDs are turned off. The transaction completes only when the LED-off reply
    /// arrives.
    /// </summary>
    private void OnDoorMonitorStateChanged(bool isOpen)
    {
        if (isOpen)
        {
            if (!string.IsNullOrEmpty(mDisplayMessage))
            {
                mBackgroundOverlay = PleaseWaitVM.PleaseWaitBackgroundCover(this.mDisplayMessage, this.mInfo);
            }

            this.TurnOnLeds();
        }
        else
        {
            this.mHardware?.HardwareLayer?.RotaryControlInterface.SendCommandToDevice(new LedsOffCommand(OnLedOffResult));
        }
    }

    private void OnDoorMonitorHardwareError(ConditionInfo info)
    {
        // basically, the hardware is fubarred and the system can't recover.
        // notification to user would be best if we know it happened, though.
        this.Completed(info);
    }

    /// <summary>
    /// Completed runs on a door hardware error or after the LED-off reply. The overlay is nulled so
    /// a later call does not cancel it twice.
    /// </summary>
    private void Completed(ConditionInfo result)
    {
        if (this.mBackgroundOverlay != null)
        {
            this.mBackgroundOverlay.HardCancel(OverlayFinishTypes.Success);
            this.mBackgroundOverlay = null;
        }

        if (this.mDoorController != null)
        {
            this.mDoorController.DoorStateChangedEvent -= this.OnDoorMonitorStateChanged;
            this.mDoorController.HardwareErrorEvent -= this.OnDoorMonitorHardwareError;
        }

        this.mCallback?.Invoke(result);
    }

    private void TurnOnLeds()
    {
        mHardware?.HardwareLayer?.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(this.OnLedOnResult));
    }

    /// <summary>
    /// An LED-on failure shows an error but does not end the transaction, which still waits for the
    /// door to close.
    /// </summary>
    private void OnLedOnResult(ConditionCodes result, string info)
    {
        if (result != ConditionCodes.None)
        {
            // display a dialog box and make no apology or waste addtional time in fixign the problem.
            new ErrorMessageOverlayVM(new ConditionInfo(result, ConditionLocations.RotaryTambourDoorTransactionTurnOnLedsResult, info), mInfo).Launch();
        }
    }

    /// <summary>
    /// Any reply counts as success, because the door has already closed.
    /// </summary>
    private void OnLedOffResult(ConditionCodes codes, string arg2)
    {
        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourDoorTransactionLedOffResult, mInfo,
        () =>
        {
            this.Completed(new ConditionInfo(ConditionCodes.None, ConditionLocations.RotaryTambourDoorTransactionLedOffResult));

        }, () =>
        {
            Completed(new ConditionInfo(ConditionCodes.ImplementationError, ConditionLocations.RotaryTambourDoorTransactionLedOffResult));
        });
    }
}
