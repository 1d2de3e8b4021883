/*
 * Lets the user pick one generic location from the template linked to a work location, and reports
 * the choice through a callback. The constructor reads the location's template once and fills the
 * inherited Choices list. That list holds the template's generics, looked up by id, without
 * missing or deactivated ones, and sorted by name. Selecting an item returns the template's
 * matching junction entry. Cancel and Up both return null.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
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
        /// <summary>
        /// Receives the template junction entry that was chosen, or null when the user backs out;
        /// it is always invoked inside Finish.
        /// </summary>
        private readonly Action<WcfTemplateGenericJunction?> mGenericCallback;
        /// <summary>
        /// Template read at construction; SelectCommandExecute maps a chosen generic back to one of
        /// its junction entries.
        /// </summary>
        private readonly WcfTemplateUpdate mTemplate;

        public LocationTemplateGenericPickerOverlayVM(IDisplayManagerInfo info, int workLocationId, string userInstructions,
            Action<WcfTemplateGenericJunction?> genericCallback, Action<string> workOrderCallback, WorkOrderUiOptions workOrderUiOption,
            bool speakPromptText, int inactivityTimeoutSecs)
            : base(info, userInstructions, workOrderCallback != null, workOrderCallback, workOrderUiOption, speakPromptText, inactivityTimeoutSecs)
        {
            mGenericCallback = genericCallback;
            using (var dba = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dba.Open();
                // The location must have a template: reading Value on a null TemplateId throws
                // InvalidOperationException.
                var templateId = new WcfLocationGetter(dba).GetByPrimaryKey(workLocationId).TemplateId.Value;
                mTemplate = new LocationTemplateDb(dba, false).GetById(templateId);
                var genericDb = new LocationGenericDb(dba, false);
                // Generics whose lookup returns null or that are deactivated are left out, so
                // Choices can hold fewer items than mTemplate.Generics.
                Choices.AddRange(mTemplate.Generics.Select(g => genericDb.GetById(g.GenericId)).Where(g => g != null && !g.Deactivated).OrderBy(g => g.Name));
            }
        }
        protected override void CancelCommandExecute()
        {
            Log.Write("User input");
            // Null tells the caller that nothing was picked.
            Finish(() => { mGenericCallback?.Invoke(null); });
        }

        protected override void SelectCommandExecute(object obj)
        {
            var generic = (WcfLocationGeneric)obj;
            // Choices hold WcfLocationGeneric objects, so the pick is matched by GenericId to
            // return the junction entry instead. First throws if no entry matches.
            Finish(() => { mGenericCallback?.Invoke(mTemplate.Generics.First((g) => { return g.GenericId == generic.Id; })); });
        }

        protected override bool UpCommandCanExecute()
        {
            // Up is always enabled and acts as a cancel.
            return true;
        }

        protected override void UpCommandExecute()
        {
            CancelCommandExecute();
        }
        #region Interface Implementations
        /// <summary>
        /// These explicit members expose the inherited commands under the overlay interface.
        /// </summary>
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
