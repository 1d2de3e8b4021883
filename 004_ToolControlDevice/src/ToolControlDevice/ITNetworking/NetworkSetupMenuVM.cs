/*
 * Builds the network setup submenu with three entries: wireless profiles, the service connection
 * button shared with MainMenuVM, and time sync against the service computer.
 */
using System;
using GuiShared.ViewModels;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.ITNetworking
{
    //  The device's network menu: wireless profiles, the service connection, time from the service
    public class NetworkSetupMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public NetworkSetupMenuVM(IDeviceInfo info, Action postExitAction = null)
            : base(info, GUIStrings.NetworkSetup, postExitAction)
        {
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.WirelessNetworkProfiles, () => new WirelessNetworkVM(info).Launch(), ConditionLocations.NetworkSetupMenuVM_WirelessNetworks, info));
            mMenuOptionsCollection.Add(MainMenuVM.GetChangeServiceConnectionMenuButton(info));
            // ServiceConnectionParams may be null, in which case the time sync item gets a null
            // computer name.
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateTimeSyncItem(info, info.DeviceParameters.ServiceConnectionParams?.ComputerName));
        }
    }
}
