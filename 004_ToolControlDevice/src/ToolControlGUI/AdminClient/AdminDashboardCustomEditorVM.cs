/*
 * Loads the location's default dashboard customization from the database, or starts a new one
 * named after the location, and hands it to a widget manager built with the device's widget
 * factory. Add and remove commands pass the chosen widget type or widget to that manager; save is
 * enabled only while the manager has changes. Saving writes the serialized layout as the
 * location's default, reloads the customization so later saves use the stored record, and tells
 * the manager the layout is saved. Disposing disposes the manager.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlDevice;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    //  Edits the tool crib dashboard of the device's location (the location's default ToolCribDashboard customization): widgets are added
    //  to and removed from a live dashboard, and saved as the location's default
    public class AdminDashboardCustomEditorVM : NotifyPropertyChangedBase, IDisposable
    {
        private readonly IDeviceInfo mDeviceInfo;
        private WcfCustomization mCustomization;

        public AdminDashboardCustomEditorVM(IDeviceInfo info)
        {
            mDeviceInfo = info;
            // With no default stored for the location, a new customization of the dashboard type
            // is edited; the first save stores it.
            mCustomization = GetLocationCustomization() ?? new WcfCustomization { CustomizationType = CustomizationTypes.ToolCribDashboard, Name = info.CurrentLocation.Name };
            var factory = new WidgetFactoryDevice(info);
            WidgetTypes = factory.WidgetTypes;
            WidgetManager = new WidgetManagerVM(info, factory, mCustomization) { IsSelected = true };
            // The command parameter must be a DashboardWidgetTypes value, or the cast throws.
            AddCommand = info.CommandFactory.Create(x => WidgetManager.AddWidget((DashboardWidgetTypes)x), ConditionLocations.ADMIN_DASHBOARD_EDITOR_MENU_VM, HandlerType.DisplayOverlay, true, true, true);
            RemoveCommand = info.CommandFactory.Create(x => WidgetManager.RemoveWidget((AbstractWidgetVM)x), ConditionLocations.ADMIN_DASHBOARD_EDITOR_MENU_VM, HandlerType.DisplayOverlay, true, true, true);
            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CustomizationUpdate, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => WidgetManager.IsChanged,
                ExecuteDelegate = x => Save()
            };
        }

        public List<DashboardWidgetTypes> WidgetTypes { get; }

        public WidgetManagerVM WidgetManager { get; }

        public ICommand AddCommand { get; }

        public ICommand RemoveCommand { get; }

        public ICommand SaveCommand { get; }

        private WcfCustomization GetLocationCustomization()
        {
            // The connection is opened and disposed within this call.
            using (var connection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                connection.Open();
                var id = new CustomizationDb(connection, false).GetLocationDefaultIdForType(mDeviceInfo.CurrentLocation.Id, CustomizationTypes.ToolCribDashboard);
                // Null when the location has no default of this type.
                return id.HasValue ? new WcfCustomizationGetter(connection).GetByPrimaryKey(id.Value) : null;
            }
        }

        private void Save()
        {
            var locationId = mDeviceInfo.CurrentLocation.Id;
            // The layout is serialized into the customization before the update, so the current
            // widgets are what is stored.
            mCustomization.SerializedData = WidgetManager.SerializeLayout();
            new CustomizationGuiUpdater(new WcfCustomizationUpdate
            {
                Customization = mCustomization,
                LocationId = locationId,
                IsSetDefault = true,
                LocationIds = new List<int> { locationId },
            }).Execute(mDeviceInfo);
            // Reloaded after the update so a customization created here is replaced by its stored
            // copy; it is null if no default is found, which the log line allows for.
            mCustomization = GetLocationCustomization();
            // Tells the manager its layout is stored; SaveCommand follows WidgetManager.IsChanged.
            WidgetManager.LayoutSaved();
            Log.Write("Dashboard saved: " + mCustomization?.LogInfo());
        }

        public void Dispose()
        {
            WidgetManager.Dispose();
        }
    }
}
