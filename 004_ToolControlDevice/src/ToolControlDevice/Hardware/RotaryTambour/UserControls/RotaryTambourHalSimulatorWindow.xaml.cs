/*
 * A window for the rotary tambour hardware mock that uses the mock as its data context and sits
 * against the right edge of the primary screen. When a window-reinitialize request arrives, it
 * unsubscribes, disposes the mock and closes itself on the UI thread.
 */
using System;
using System.Windows;
using Common;
using Common.EventAggregator.Events;
using GuiShared.Device.Hardware.Mocks;
using GuiShared.Events;
using GuiShared;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    public partial class RotaryTambourHalSimulatorWindow : Window
    {
        private RotaryTambourHALMock mHardwareMock;
        private readonly IDeviceInfo mInfo;

        /// <param name="rightOffset"> A number to move the window to the left of where it would be placed by default to avoid overlapping the AndonPanels on some TC Suite devices</param>
        public RotaryTambourHalSimulatorWindow(RotaryTambourHALMock hardware, IDeviceInfo deviceInfo, double rightOffset = 0)
        {
            mHardwareMock = hardware;
            mInfo = deviceInfo;
            DataContext = mHardwareMock;
            InitializeComponent();
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequested, ThreadOption.UIThread, true);
            // Width is read after InitializeComponent. For example, a 1920-wide screen, a 400-wide
            // window and an offset of 100 give a Left of 1420.
            Left = SystemParameters.PrimaryScreenWidth - Width - rightOffset;
            Top = 0;
            Height = SystemParameters.MaximizedPrimaryScreenHeight - 10;
        }

        private void OnWindowReinitializeRequested(ReinitCustomInfo info)
        {
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.TCT_Hw_Rt_RotaryTambourHalSimulatorWindow_OnWindowReinitializeRequested, mInfo,
                () =>
                {
                    Dispose();
                    ToolControlGUI.ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close);
                },
                () =>
                {
                    ToolControlGUI.ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close);
                });
        }

        /// <summary>
        /// Because of the null-conditional call and the reset to null, a second call leaves the
        /// already disposed mock alone.
        /// </summary>
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Unsubscribe(OnWindowReinitializeRequested);
            mHardwareMock?.Dispose();
            mHardwareMock = null;
        }
    }
}
