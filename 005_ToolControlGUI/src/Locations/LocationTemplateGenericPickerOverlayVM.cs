using System;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.Interfaces;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using System.Data.Common;
using ToolControl.Database.Update;

namespace ToolControlGUI.Locations.Templates
{
    public class LocationTemplateGenericPickerOverlayVM : AbstractWorkLocationSelectorVM, IGenericButtonSelector, IStandardDeviceOverlay<object>
    {
        private readonly Action<WcfTemplateGenericJunction?> mGenericCallback;
        private readonly WcfTemplateUpdate mTemplate;
        protected override void CancelCommandExecute()
        {
            Log.Write("User input");
            Finish(() => { mGenericCallback?.Invoke(null); });
        }

        protected override void SelectCommandExecute(object obj)
        {
            var generic = (WcfLocationGeneric)obj;
            Finish(() => { mGenericCallback?.Invoke(mTemplate.Generics.First((g) => { return g.GenericId == generic.Id; })); });
        }

        protected override bool UpCommandCanExecute()
        {
            return true;
        }

        protected override void UpCommandExecute()
        {
            CancelCommandExecute();
        }
        #region Interface Implementations
        ICommand IStandardDeviceOverlay<object>.FinishCommand { get { return FinishCommand; } }
        ICommand IStandardDeviceOverlay<object>.CancelCommand { get { return CancelCommand; } }
        ICommand IStandardDeviceOverlay<object>.HelpCommand { get { return HelpCommand; } }
        ICommand IStandardDeviceOverlay<object>.QrCommand { get { return QrCommand; } }
        ICommand IStandardDeviceOverlay<object>.DiagnosticsCommand { get { return DiagnosticsCommand; } }
        ICommand IStandardDeviceOverlay<object>.SettingsCommand { get { return SettingsCommand; } }
        ICommand IStandardDeviceOverlay<object>.AdvanceCommand { get { return AdvanceCommand; } }
        ICommand IStandardDeviceOverlay<object>.KeyboardCommand { get { return KeyboardCommand; } }
        #endregion
    }
}
