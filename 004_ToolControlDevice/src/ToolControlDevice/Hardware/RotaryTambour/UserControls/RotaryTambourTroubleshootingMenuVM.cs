/*
 * Builds the troubleshooting menu for a rotary tambour device: diagnostics, a confirmed wipe of
 * tambour bins, a locker-hub submenu when one is attached, and a forced reinitialise item. The
 * wipe reads every compartment from the database and keeps the ones not numbered as flex hub. It
 * wraps each in a compartment update with its flag set to true and runs them through the
 * compartment GUI updater as the current employee.
 */
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Hardware.RotaryTambour.Diagnostics;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlSystem.LocalizedText.GUIStrings;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    class RotaryTambourTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public RotaryTambourTroubleshootingMenuVM(IDeviceInfo info, RotaryTambourHardware rotaryTambourHardware) : base(info, Troubleshooting)
        {
            mHardware = rotaryTambourHardware;
            // Diagnostics needs the diagnostics permission, and the launched VM receives the
            // wrapper's callback.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.Diagnostics, info, Permissions.Diagnostics, ConditionLocations.TCT_Hw_LockerHub_RotaryTambourTroubleshootingMenuVM,
                cb =>
                {
                    new RotaryTambourDiagnosticsVM(info, mHardware, cb).Launch();
                }));
            // The wipe runs only when the confirmation dialog answers true. Any other answer
            // leaves the bins untouched.
            mMenuOptionsCollection.Add(new MainMenuItem("Wipe all rotary bins", Permissions.AddRemoveModifyToolsBinsEtc, info, () =>
            {
                new DialogOverlayVM("This will delete ALL rotary tambour assigned bins.  Are you sure?", info,
                    answer =>
                    {
                        if (answer)
                        {
                            WipeAllRotaryBins();
                        }
                    }, "Delete", "Cancel").Launch();
            }, ConditionLocations.TCT_Dev_Rt_RotaryTambourTroubleshootingMenuVM, false));
            if (mHardware.HardwareLayer.LockerHubAttached)
            {
                mMenuOptionsCollection.Add(new MainMenuItem(Troubleshooting + ": " + GUIStrings.LockerHub, () => { new LockerHubTroubleshootingMenuVM(info, mHardware, true).Launch(); },
                    ConditionLocations.TCT_Dev_Rt_RotaryTambourTroubleshootingMenuVM2, info));
            }
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateForceReinitItem(info));
        }

        private void WipeAllRotaryBins()
        {
            var compartments = GetAllCompartmentsInDb();
            // Flex hub compartments are filtered out, so locker-hub bins survive the wipe.
            var updates = compartments.Where(edc => !WcfCompartment.IsCompartmentNumberFlexHub(edc.CompartmentNumber)).Select(e => new WcfCompartmentUpdate(e, true)).ToList();
            // Runs as the current employee, using the device's event manager and connection
            // string.
            new CompartmentGuiUpdater(updates, mDeviceInfo.EventInfo).Execute(mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.EventManager, mDeviceInfo.DbConnectionString, true);
        }

        /// <summary>
        /// The connection is opened just for this read, and every compartment from the getter is
        /// returned before the connection is disposed.
        /// </summary>
        private List<WcfCompartment> GetAllCompartmentsInDb()
        {
            using (var conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                conn.Open();
                var wcfCompartmentGetter = new WcfCompartmentGetter(conn);
                return wcfCompartmentGetter.GetAll();
            }
        }

        private readonly RotaryTambourHardware mHardware;
    }
}
