/*
 * Shows a WPF window bound to a locker hub hardware mock, placed against the right edge of the
 * primary screen at full working height, with a button that closes all mock doors. A window
 * reinitialize request disposes the window's resources and closes it.
 */
using System;
using System.Windows;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using ToolControlGUI;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    /// <summary>
    /// Interaction logic for LockerHubHalSimulatorWindow.xaml
    /// </summary>
    public partial class LockerHubHalSimulatorWindow : Window
    {
        private LockerHubHALMock mHardwareMock;
        private readonly IDeviceInfo mInfo;

        public LockerHubHalSimulatorWindow(LockerHubHALMock lockerHubHal, IDeviceInfo info)
        {
            mHardwareMock = lockerHubHal;
            mInfo = info;
            // Set before InitializeComponent so the XAML bindings resolve against the mock as they
            // are created.
            DataContext = mHardwareMock;

            InitializeComponent();
            
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequested, ThreadOption.UIThread, true);

            // Uses the Width set by the XAML; a 1920-wide screen and a 400-wide window give Left
            // 1520.
            Left = SystemParameters.PrimaryScreenWidth - Width;
            Top = 0;

            Height = SystemParameters.MaximizedPrimaryScreenHeight;
        }
        
        private void OnWindowReinitializeRequested(ReinitCustomInfo info)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.WindowReinitRequest_00, mInfo,
                () =>
                {
                    Dispose();
                    // Close is sent back to the UI thread because this delegate runs in a
                    // background task.
                    ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close);
                },
                () => 
                {
                    ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close);
                });
        }

        private void OnCloseDoorsClick(object sender, RoutedEventArgs e)
        {
            mHardwareMock?.CloseAllDoors();
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Unsubscribe(OnWindowReinitializeRequested);
            mHardwareMock?.Dispose();
            // Clearing the reference makes later door clicks and a second Dispose skip the mock.
            mHardwareMock = null;
        }
    }
}
