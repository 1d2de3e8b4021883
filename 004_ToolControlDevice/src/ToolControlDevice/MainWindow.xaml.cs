/*
 * Sets up the device at construction. It picks the hardware state manager through
 * DeviceStateManagerFactory and stores it on the info object. It then creates the sound manager,
 * the log in scan manager and the bar code scan processor, and subscribes to shutdown requests. A
 * shutdown request either cancels a pending low battery shutdown, or shows an optional message and
 * has the hardware layer shut down before the application ends. OnClosed unsubscribes, disposes
 * what the constructor created and closes the service connection.
 */
using System;
using System.Windows;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Login;
using ToolControlDevice.StateManagers;
using ToolControlGUI.HardwareInterfaces;
using ToolControlSystem.Enums;

namespace ToolControlDevice
{
    //  The device's window: its status bar (service link, menu, log out) over the state manager the device's hardware type picks, and the overlays on top;
    //  it answers the device's shutdown requests through the state manager, its sound requests through SoundManager, and processes hand-held scans
    public partial class MainWindow : Window
    {
        private readonly DeviceInfo mInfo;
        private readonly ILogInScanManager mLogInScanManager;
        private readonly BarCodeScanProcessor mBarCodeScanProcessor;
        private readonly SoundManager mSoundManager;

        public MainWindow(DeviceInfo info)
        {
            InitializeComponent();
            mInfo = info;
            // Registers MenuTemplate as the implicit data template for
            // AbstractDeviceMenuVM<IDeviceInfo>, keyed in code by that closed generic type.
            Resources.Add(new DataTemplateKey(typeof(AbstractDeviceMenuVM<IDeviceInfo>)), Resources["MenuTemplate"]);
            Log.Write($"Device {info.Device.SerialNumber} starts its {info.DeviceParameters.HardwareConfig} state manager");
            // The hardware layer must be set before the shutdown subscription below, because
            // OnShutdownRequest calls it.
            info.HardwareLayer = DeviceStateManagerFactory.GetHardwareLayer(info);
            mSoundManager = new SoundManager(info);
            mLogInScanManager = new LogInScanManager(info, info.DeviceParameters);
            mBarCodeScanProcessor = new BarCodeScanProcessor(info, info.DeviceLocation.Id);
            // Handled on a background thread, so the application shutdown further down is sent
            // through the Dispatcher.
            info.EventManager.GetEvent<ShutdownRequestEvent>().Subscribe(OnShutdownRequest, ThreadOption.BackgroundThread, true);
            DataContext = info;
        }

        private void OnShutdownRequest(ShutdownRequestInfo request)
        {
            Log.Write(Log.Type.IMPORTANT, $"Shutdown requested by {request.RequestedBy}: {request.ShutdownType} {request.NewSoftwareVersion}");
            // A cancelled low battery shutdown only undoes a pending one and ends here, with no
            // message and no power change.
            if (request.ShutdownType == ShutdownTypes.LowBatteryCancelled)
            {
                Log.Write($"Shutdown cancelled: {mInfo.HardwareLayer.CancelShutdown()}");
                return;
            }
            if (request.ShowMessage)
            {
                new MessageOverlayVM(request.Message ?? ToolControlSystem.LocalizedText.GUIStrings.Shutdown, mInfo).Launch();
            }
            // For example, LowBattery gives removePower true and emergency false. BatteryDamaged
            // and System give both true. SoftwareUpdate gives removePower false and passes false
            // as the second flag.
            bool removePower = request.ShutdownType == ShutdownTypes.System || request.ShutdownType == ShutdownTypes.Shutdown_PerformPowerOff
                || request.ShutdownType == ShutdownTypes.LowBattery || request.ShutdownType == ShutdownTypes.BatteryDamaged;
            bool emergency = request.ShutdownType == ShutdownTypes.BatteryDamaged || request.ShutdownType == ShutdownTypes.System;
            mInfo.HardwareLayer.Shutdown(removePower, request.ShutdownType != ShutdownTypes.SoftwareUpdate, emergency, false, success =>
            {
                Log.Write(Log.Type.IMPORTANT, $"Hardware shut down ({(success ? "done" : "failed")}), the device program ends");
                // The callback may arrive on any thread, so the application shutdown goes through
                // the window's Dispatcher. It runs whether the hardware shutdown succeeded or not.
                Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribed first, so no shutdown request reaches a hardware layer that is being
            // disposed.
            mInfo.EventManager.GetEvent<ShutdownRequestEvent>().Unsubscribe(OnShutdownRequest);
            mBarCodeScanProcessor.Dispose();
            mLogInScanManager.Dispose();
            (mInfo.HardwareLayer as IDisposable)?.Dispose();
            mSoundManager.Dispose();
            mInfo.CloseServiceConnection();
            Log.Write("Device closed");
            base.OnClosed(e);
        }
    }
}
