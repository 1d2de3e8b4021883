using System.Windows.Input;

namespace GuiShared.ViewModels
{
    //  The buttons of the device's standard overlay frame, as an overlay offers them
    public interface IStandardDeviceOverlay<T>
    {
        ICommand FinishCommand { get; }
        ICommand CancelCommand { get; }
        ICommand HelpCommand { get; }
        ICommand QrCommand { get; }
        ICommand DiagnosticsCommand { get; }
        ICommand SettingsCommand { get; }
        ICommand AdvanceCommand { get; }
        ICommand KeyboardCommand { get; }
    }

    public interface IStandardDeviceOverlay : IStandardDeviceOverlay<object>
    {
    }
}
