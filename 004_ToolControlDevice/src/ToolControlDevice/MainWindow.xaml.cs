using System;
using System.Windows;
using Common;
using ToolControlDevice.Login;
using ToolControlDevice.StateManagers;

namespace ToolControlDevice
{
    //  The device's window: its status bar (service link, menu, log out) over the state manager the device's hardware type picks, and the overlays on top
    public partial class MainWindow : Window
    {
        private readonly DeviceInfo mInfo;
        private readonly ILogInScanManager mLogInScanManager;

        public MainWindow(DeviceInfo info)
        {
            InitializeComponent();
            mInfo = info;
            Resources.Add(new DataTemplateKey(typeof(AbstractDeviceMenuVM<IDeviceInfo>)), Resources["MenuTemplate"]);
            Log.Write($"Device {info.Device.SerialNumber} starts its {info.DeviceParameters.HardwareConfig} state manager");
            info.HardwareLayer = DeviceStateManagerFactory.GetHardwareLayer(info);
            mLogInScanManager = new LogInScanManager(info, info.DeviceParameters);
            DataContext = info;
        }

        protected override void OnClosed(EventArgs e)
        {
            mLogInScanManager.Dispose();
            (mInfo.HardwareLayer as IDisposable)?.Dispose();
            Log.Write("Device closed");
            base.OnClosed(e);
        }
    }
}
