/*
 * Builds the technician system-changes menu with four entries: change foam file, change drawer
 * heights, change service connection and edit employee. The last three come from static factories,
 * so other menus can reuse the same buttons.
 */
using ToolControlDevice.Hardware.Toolbox.Configuration;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI.Shared;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class ToolboxSystemChangesMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        private readonly ToolboxHardware mToolboxHardware;

        public ToolboxSystemChangesMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware) : base(info, GUIStrings.SystemChanges)
        {
            mToolboxHardware = toolboxHardware;
            
                // A plain menu item rather than a wrapped-access one, so it has no precondition
                // check and passes no completion callback to the foam menu.
                mMenuOptionsCollection.Add(new GuiShared.ViewModels.MainMenuItem(GUIStrings.Change + ": " + GUIStrings.FoamFile, Permissions.Technician, info,
                    () =>
                    {
                        AbstractOverlayVM changeFoam = new ChangeDrawerFoamMenuVM(mDeviceInfo, mToolboxHardware);
                        changeFoam.Launch();
                    },
                    ConditionLocations.Locked_Object476
                ));

            mMenuOptionsCollection.Add(GetCameraConfigDrawerHeightsButton(info, toolboxHardware));
            mMenuOptionsCollection.Add(MainMenuVM.GetChangeServiceConnectionMenuButton(info));
            mMenuOptionsCollection.Add(MainMenuVM.GetEditEmployeeMenuButton(info));
        }

        /// <summary>
        /// Static so other menus can add the same button; the drawer heights editor opens only if
        /// its hardware precondition check allows it.
        /// </summary>
        public static IMenuButtonProvider GetCameraConfigDrawerHeightsButton(IDeviceInfo info, ToolboxHardware toolboxHardware)
        {
            return new MenuItemWrappedAccess(GUIStrings.Change + ": " + GUIStrings.DrawerHeights,
                info, Permissions.Technician, ConditionLocations.Locked_Object477,
                cb =>
                {
                    AbstractOverlayVM configurationManager = new ConfigurationManagerVM(info, toolboxHardware, cb);
                    configurationManager.Launch();
                },
                () => ConfigurationManagerVM.PreConditionCheck(toolboxHardware)
            );
        }
    }
}
