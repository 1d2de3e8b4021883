/*
 * Drives the lifecycle of a rotary tambour device, with an optional attached locker hub.
 * Initialize builds a simulated or real hardware layer and runs its initializer, either directly
 * in test mode or through an overlay. The result goes into InitializeResult and is then passed to
 * the saved callback. Re-initializing first shuts the current layer down, and the new layer is
 * only built from that shutdown callback, so two layers are never active together. After
 * initialization, compartment updates reload the setup from file, and login succeeds only if the
 * last initialization returned Normal.
 */
using Common;
using Common.EventAggregator.Events;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using GuiShared;
using GuiShared.Events;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    public class RotaryTambourHardware : IMainHwInterface, ILockerHubMainHw
    {
        /// <summary>
        /// Stored by Initialize, invoked once by OnInitializeComplete and then cleared, so a later
        /// completion without a new Initialize reports to nobody.
        /// </summary>
        private Action<ConditionInfo> mInitCallback;

        /// <summary>
        /// Starts as HardwareError so that anything reading it before initialization finishes, such
        /// as LogIn, sees a failure rather than success.
        /// </summary>
        public ConditionInfo InitializeResult { get; private set; } = new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.RotaryTambourHardwareContructor, null);
        /// <summary>
        /// Handed to the initialize-error handler together with InitializeResult when LogIn finds a
        /// failed initialization.
        /// </summary>
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();
        /// <summary>
        /// When set, the initializer runs without the overlay, no simulator windows open, and the
        /// mocks receive false for their flag argument.
        /// </summary>
        private readonly bool mTestMode;
        private RotaryTambourHalSimulatorWindow mHwSimulatorWindow;
        private LockerHubHalSimulatorWindow mLockerHubSimulatorWindow;

        public RotaryTambourHardware(IDeviceInfo deviceInfo, bool simulateHardware = false, bool isTestMode = false)
        {
            Info = deviceInfo;
            IsSimulator = simulateHardware;
            mTestMode = isTestMode;
        }

        public IRotaryTambourHAL HardwareLayer { get; private set; }
        public OpenAndCloseDoorMonitor DoorController { get; private set; }
        /// <summary>
        /// Gives locker hub code the same layer object; this compiles only because
        /// IRotaryTambourHAL converts implicitly to ILockerHubHAL.
        /// </summary>
        ILockerHubHAL ILockerHubMainHw.HardwareLayer => HardwareLayer;
        public FxSetupDisplay FxSetup { get; set; }
        public IDeviceInfo Info { get; private set; }
        /// <summary>
        /// Yields "CBI: &lt;board&gt;" plus "\nHub &lt;cbi&gt;" only when a hub is attached; before
        /// initialization both null checks leave just "CBI: ".
        /// </summary>
        public string HwInfo => "CBI: " + ((IRotaryTambourHalInitializer)HardwareLayer)?.BoardVersion + ((HardwareLayer?.LockerHubAttached ?? false) ? "\nHub " + ((ILockerHubHAL)HardwareLayer)?.CbiVersion : "");

        public bool SupportsLogin => true;
        public bool SupportsLogout => true;

        public Action TroubleshootingMenuProvider => () => new RotaryTambourTroubleshootingMenuVM(Info, this).Launch();

        public Action SystemChangesMenuProvider => () => new RotaryTambourSystemChangesMenuVM(Info, this).Launch();

        public bool IsSimulator { get; }

        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            mInitCallback = resultCallback;
            // Reset so that a re-initialization does not keep reporting the previous success while
            // the new one is still running.
            InitializeResult = new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.RotaryTambourHardwareContructor, null);
            if (HardwareLayer != null)
            {
                Common.Log.Write("Disposing HardwareLayer to re-initialize");
                // The new layer is built from the shutdown callback, whose result code is ignored,
                // so teardown always finishes before a new layer starts.
                DisposeHardwareLayer(false, OnHardwareLayerDisposedPriorToInit);
            }
            else
                InitializeHardwareLayer();
        }

        /// <summary>
        /// Unsubscribes first so compartment updates stop arriving during teardown; HardwareLayer
        /// must be non-null here, and it is not cleared afterwards, so a later Initialize takes the
        /// dispose path again.
        /// </summary>
        private void DisposeHardwareLayer(bool removePower, Action<ConditionCodes> callback)
        {
            Info.EventManager.GetEvent<CompartmentUpdateEvent>().Unsubscribe(OnCompartmentUpdated);
            if (mHwSimulatorWindow != null)
            {
                Info.ErrorHandlerFactory(() =>
                {
                    mHwSimulatorWindow.Dispose();
                    mHwSimulatorWindow.Close();
                    mHwSimulatorWindow = null;
                }, ConditionLocations.RotaryTambourEnd, HandlerType.Specific);
            }
            if (mLockerHubSimulatorWindow != null)
            {
                Info.ErrorHandlerFactory(() =>
                {
                    mLockerHubSimulatorWindow.Dispose();
                    mLockerHubSimulatorWindow.Close();
                    mLockerHubSimulatorWindow = null;
                }, ConditionLocations.LockerHubEnd, HandlerType.Specific);
            }

            if (DoorController != null)
            {
                DoorController.Dispose();
                DoorController = null;
            }

            HardwareLayer.Shutdown(callback);

        }
        private void OnHardwareLayerDisposedPriorToInit(ConditionCodes result)
        {
            InitializeHardwareLayer();
        }
        private void InitializeHardwareLayer()
        {
            // Comes from the device parameters and decides whether a hub mock is created, or is
            // passed to the real layer.
            var lockerHubAttached = Info.DeviceParameters.HasLockerHub;
            if (IsSimulator)
            {
                // Without a hub, null is passed to the tambour mock.
                LockerHubHALMock lockerHubMock = lockerHubAttached ? new LockerHubHALMock(Info, !mTestMode) : null;
                HardwareLayer = new RotaryTambourHALMock(Info, lockerHubMock, !mTestMode, false);
                if (!mTestMode)
                {
                    Info.ErrorHandlerFactory(() =>
                    {
                        if (lockerHubAttached)
                        {
                            // The hub window is created first because its width is used as the
                            // tambour window's offset, which is 0 without a hub.
                            mLockerHubSimulatorWindow = new LockerHubHalSimulatorWindow(lockerHubMock, Info);
                            mLockerHubSimulatorWindow.Show();
                        }

                        mHwSimulatorWindow = new RotaryTambourHalSimulatorWindow((RotaryTambourHALMock)HardwareLayer, Info, lockerHubAttached ? mLockerHubSimulatorWindow.Width : 0);
                        mHwSimulatorWindow.Show();
                    }, ConditionLocations.RotaryTambourInThis, HandlerType.Specific);
                }
                
            }
            else
                HardwareLayer = new RotaryTambour.HwAbstractionLayer(lockerHubAttached);

            //Starting initialization
            var initializer = HardwareLayer.GetInitializer(Info, this);
            // Test mode starts the initializer directly; otherwise the overlay receives the
            // initializer and the completion callback and drives it.
            if (mTestMode)
                initializer.Start(OnInitializeComplete);
            else
                new HardwareInitializerOverlayVM(initializer, OnInitializeComplete, GUIStrings.Initializing, Info.Device.SerialNumber, Info).Launch();
        }
        private void OnInitializeComplete(ConditionInfo result)
        {
            Log.Write("Hardware initialize result: " + result?.DevInfo());
            InitializeResult = result;

            if (InitializeResult.Condition == ConditionCodes.Normal)
            {
                // The door monitor exists only after a Normal result, so DoorController stays null
                // after a failed initialization.
                DoorController = new OpenAndCloseDoorMonitor(Info, ((IRotaryTambourHalInitializer)HardwareLayer).RotaryControlInterface);
            }
            // Subscribed whatever the result, with delivery on a background thread;
            // DisposeHardwareLayer removes this subscription.
            Info.EventManager.GetEvent<CompartmentUpdateEvent>().Subscribe(OnCompartmentUpdated, ThreadOption.BackgroundThread, true);
            mInitCallback?.Invoke(InitializeResult);
            mInitCallback = null;
        }

        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            // A Normal initialization needs no hardware work; otherwise the shared hardware layer
            // decides the outcome and calls resultCallback.
            if (InitializeResult.Condition == ConditionCodes.Normal)
                resultCallback?.Invoke(ConditionCodes.Normal);
            else
                Info.HardwareLayer.HandleInitializeError(InitializeResult, AdditionalConditions, true, resultCallback);
        }

        /// <summary>
        /// Logout, securing and battery eject mode all report Normal immediately, without touching
        /// the hardware.
        /// </summary>
        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false)
        {
            resultCallback?.Invoke(ConditionCodes.Normal, null);
        }

        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            resultCallback?.Invoke(ConditionCodes.Normal);
        }

        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            resultCallback?.Invoke(ConditionCodes.Normal);
        }

        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            // Uses the same teardown as re-initialization, and the caller's callback receives the
            // layer's shutdown result.
            DisposeHardwareLayer(removePower, callback);
        }

        /// <summary>
        /// The list of updated compartments is not read: the whole setup is reloaded for this
        /// serial number, and simulators are told to apply the updated signature.
        /// </summary>
        private void OnCompartmentUpdated(List<int> obj)
        {
            InitializerFxSetup.ReloadFromFile(Info.Device.SerialNumber, Info, this);
            Info.EventManager.GetEvent<GuiShared.Events.SimulatorDrawerTrainingInfoEvent>().Publish(DrawerSignatureCollectionModes.ApplyUpdateSignature);
        }
    }
}
