/*
 * Opens a quantity editor for one tool. It loads the tool's display record first and shows an
 * error message when the id matches nothing. When the editor returns a different quantity, it
 * writes that quantity into the loaded record and sends it as a tool change update.
 */
using GuiShared;
using System.Windows;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControl.Database;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    public static class FullToolQuantityUpdateLauncher
    {
        public static void Launch(IDisplayManagerInfo info, int toolId, int localLocationId = -1)
        {
            ToolDisplay tool;
            // The connection is disposed before the overlay opens, so the callback works on the
            // snapshot loaded here.
            using (var connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                tool = new ToolDisplayGetter(connection, info.UserDefinedFieldCache).GetByPrimaryKey(toolId);
            }

            if (tool == null)
            {
                new MessageOverlayVM($"{GUIStrings.Error}: {GUIStrings.Tool} ({GUIStrings.NotAvailable})", info).Launch();
                return;
            }

            new ToolQuantityUpdateOverlayVM(info, tool, (decimal newQuantity) =>
            {
                info.ErrorHandlerFactory(() =>
                {
                    // If the tool loaded with 10 and the editor returns 10, nothing is sent; 12
                    // would be written and sent.
                    if (newQuantity == tool.ToolInfo.Quantity)
                    {
                        Common.Log.Write($"User did not make a change to the quantity so we are done.");
                        return;
                    }

                    Common.Log.Write($"FullToolQuantityUpdateOverlayVM got a new quantity back from the child VM: {newQuantity}");

                    // The whole loaded ToolInfo goes into the update, with only Quantity changed.
                    tool.ToolInfo.Quantity = newQuantity;

                    var changeUpdate = new WcfToolChangeUpdate(tool.Id, tool.ToolInfo);

                    ToolChangeUpdaterFactory.ExecuteUpdater(info, changeUpdate, tool.ToolInfo.DeviceLocationID, localLocationId);

                }, ConditionLocations.UIAction_ToolQuantityUpdateLauncher_Launch);
            }, true).Launch();
        }
    }
}
