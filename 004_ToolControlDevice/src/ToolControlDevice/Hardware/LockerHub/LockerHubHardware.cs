/*
 * Brings up the locker hub's hardware layer and reports the outcome to whoever called Initialize.
 * Initialize first shuts down any existing layer, then builds either the mock layer or the real
 * abstraction layer. The mock layer also gets a simulator window outside test mode. The new
 * layer's initializer runs directly in test mode, or under an initializing overlay otherwise.
 * OnInitializeComplete stores the result, which LogIn later checks, and subscribes to compartment
 * updates, each of which reloads the module setup from file. Shutdown and re-initialization both
 * pass through DisposeHardwareLayer, which unsubscribes, closes the simulator window and shuts the
 * layer down.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Events;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub
{
    //  The locker hub as the device's main hardware: its hardware layer (the CBI board, or the simulated board with its window)
    //  and its module setup; a compartment change reloads the setup
    public class LockerHubHardware : IMainHwInterface, ILockerHubMainHw
    {
        private readonly bool mTestMode;
        /// <summary>
        /// Set by Initialize and cleared after its single invocation in OnInitializeComplete, so a
        /// later completion reaches no stale caller.
        /// </summary>
        private Action<ConditionInfo> mInitCallback;
        /// <summary>
        /// Created only in simulation outside test mode; DisposeHardwareLayer closes it and sets it
        /// back to null.
        /// </summary>
        private LockerHubHalSimulatorWindow mSimulatorWindow;

        public LockerHubHardware(IDeviceInfo deviceInfo, bool simulateHardware = false, bool isTestMode = false)
        {
            Info = deviceInfo;
            IsSimulator = simulateHardware;
            mTestMode = isTestMode;
        }

        public IDeviceInfo Info { get; }
        public ILockerHubHAL HardwareLayer { get; private set; }
        public FxSetupDisplay FxSetup { get; set; }
        /// <summary>
        /// Starts as a hardware error, so LogIn fails until an initialization has reported its
        /// result.
        /// </summary>
        public ConditionInfo InitializeResult { get; private set; } = new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.LockerHubFxInit, null);
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();

        public bool IsSimulator { get; }
        public bool SupportsLogin => true;
        public bool SupportsLogout => true;
        /// <summary>
        /// With no hardware layer yet, the null-conditional yields null and the text is just "Hub
        /// ".
        /// </summary>
        public string HwInfo => "Hub " + HardwareLayer?.CbiVersion;

        public Action SystemChangesMenuProvider => () => new LockerHubSystemChangesMenuVM(Info, this, false).Launch();
        public Action TroubleshootingMenuProvider => () => new LockerHubTroubleshootingMenuVM(Info, this, false).Launch();

        //------------------------------------------------------------------------------------------
        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            mInitCallback = resultCallback;
            // Reset before each run, so a LogIn during re-initialization sees a failure instead of
            // the previous result.
            InitializeResult = new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.LockerHubFxInit, null);
            if (HardwareLayer != null)
            {
                Log.Write("Disposing HardwareLayer to re-initialize");
                // The new layer is built only in the shutdown callback, after the old one has
                // finished shutting down; the condition passed to that callback is ignored.
                DisposeHardwareLayer(result => InitializeHardwareLayer());
            }
            else
            {
                InitializeHardwareLayer();
            }
        }

        private void InitializeHardwareLayer()
        {
            IHardwareInitializer initializer;
            if (IsSimulator)
            {
                var mock = new LockerHubHALMock(Info, !mTestMode);
                HardwareLayer = mock;
                initializer = mock.GetInitializer(Info, this);
                if (!mTestMode)
                {
                    Info.ErrorHandlerFactory(() =>
                    {
                        mSimulatorWindow = new LockerHubHalSimulatorWindow(mock, Info);
                        mSimulatorWindow.Show();
                    }, ConditionLocations.LockerHubFxInit, HandlerType.Specific);
                }
            }
            else
            {
                var hal = new HwAbstractionLayer();
                HardwareLayer = hal;
                initializer = hal.GetInitializer(Info, this);
            }

            if (mTestMode)
            {
                // Test mode skips the overlay and starts the initializer with the completion
                // handler directly.
                initializer.Start(OnInitializeComplete);
            }
            else
            {
                new HardwareInitializerOverlayVM(initializer, OnInitializeComplete, GUIStrings.Initializing, Info.Device.SerialNumber, Info).Launch();
            }
        }

        private void OnInitializeComplete(ConditionInfo result)
        {
            Log.Write("Hardware initialize result: " + result?.DevInfo());
            InitializeResult = result;
            // Subscribed on every completion; because DisposeHardwareLayer unsubscribes first, a
            // re-initialization does not leave a second subscription.
            Info.EventManager.GetEvent<CompartmentUpdateEvent>().Subscribe(OnCompartmentUpdated, ThreadOption.BackgroundThread, true);
            mInitCallback?.Invoke(InitializeResult);
            mInitCallback = null;
        }

        private void OnCompartmentUpdated(List<int> compartmentIds)
        {
            // The compartment ids are not used: any update reloads the whole setup for this
            // device's serial number.
            InitializerFxSetup.ReloadFromFile(Info.Device.SerialNumber, Info, this);
        }

        private void DisposeHardwareLayer(Action<ConditionCodes> callback)
        {
            // Unsubscribing first stops compartment updates from reloading the setup while the
            // layer shuts down.
            Info.EventManager.GetEvent<CompartmentUpdateEvent>().Unsubscribe(OnCompartmentUpdated);
            if (mSimulatorWindow != null)
            {
                Info.ErrorHandlerFactory(() =>
                {
                    mSimulatorWindow.Dispose();
                    mSimulatorWindow.Close();
                    mSimulatorWindow = null;
                }, ConditionLocations.LockerHubEnd, HandlerType.Specific);
            }
            // The callback receives the layer's own shutdown condition.
            HardwareLayer.Shutdown(callback);
        }

        //------------------------------------------------------------------------------------------
        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            if (InitializeResult.Condition == ConditionCodes.Normal)
            {
                resultCallback?.Invoke(ConditionCodes.Normal);
            }
            else
            {
                // A failed or still pending initialization is handed, together with the additional
                // conditions, to the hardware layer from Info (not this class's HardwareLayer
                // property), which reports to resultCallback.
                Info.HardwareLayer.HandleInitializeError(InitializeResult, AdditionalConditions, true, resultCallback);
            }
        }

        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false)
        {
            // Logging out needs no hardware step here, so every parameter is ignored and Normal is
            // reported.
            resultCallback?.Invoke(ConditionCodes.Normal, null);
        }

        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            resultCallback?.Invoke(ConditionCodes.Normal);
        }

        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            // Battery eject is always reported as NotSupportedError.
            resultCallback?.Invoke(ConditionCodes.NotSupportedError);
        }

        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            if (HardwareLayer == null)
            {
                // Nothing was initialized, so there is nothing to shut down.
                callback?.Invoke(ConditionCodes.Normal);
                return;
            }
            DisposeHardwareLayer(callback);
        }
    }
}
