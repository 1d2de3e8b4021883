/*
 * Builds the crib's troubleshooting menu with two items, in this order: the service diagnostics
 * wrapped access item and the allow remote support item.
 */
using ToolControlDevice.OverlayControls.Menu;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.ToolCrib
{
    public class ToolCribTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public ToolCribTroubleshootingMenuVM(IDeviceInfo info)
            : base(info, GUIStrings.Troubleshooting, null)
        {
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateServiceDiagnosticsWrappedAccessMenuItem(info));
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateAllowRemoteSupportItem(info));
        }
    }
}
