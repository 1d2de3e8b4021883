/*
 * Edits the quantity of one tool. The constructor loads the tool by id, shows an error overlay if
 * it is missing, and otherwise opens the quantity entry overlay with OnNewQuantitySet as its
 * callback. The callback sends a tool change update only when the quantity differs.
 */
using GuiShared.ViewModels;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class FullToolQuantityUpdateOverlayVM
    {
        private IDisplayManagerInfo mInfo;
        private ToolDisplay mTool;
        private int mLocalLocationId;

        public FullToolQuantityUpdateOverlayVM(IDisplayManagerInfo info, int toolId, int localLocationId = -1)
        {
            mInfo = info;
            mLocalLocationId = localLocationId;

            using (var dbConnection = ToolControl.Database.DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();

                mTool = new ToolDisplayGetter(dbConnection, info.UserDefinedFieldCache).GetByPrimaryKey(toolId);
            }

            // With no tool loaded, the quantity overlay is never launched, so OnNewQuantitySet
            // cannot run with a null mTool.
            if (mTool is null)
            {
                new MessageOverlayVM(GUIStrings.Error + ": " + GUIStrings.Tool + " (" + GUIStrings.NotAvailable + ")", info).Launch();
                return;
            }

            new ToolQuantityUpdateOverlayVM(info, mTool, OnNewQuantitySet).Launch();
        }

        private void OnNewQuantitySet(decimal newQuantity)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                // Entering the same value, e.g. 5 when the tool already has 5, ends without
                // sending anything.
                if (newQuantity == mTool.ToolInfo.Quantity)
                {
                    Common.Log.Write("User did not make a change to the quantity so we are done.");
                    return;
                }

                Common.Log.Write($"FullToolQuantityUpdateOverlayVM got a new quantity back from the child VM: {newQuantity}");

                // The loaded tool object is changed in place before it is wrapped in the update.
                mTool.ToolInfo.Quantity = newQuantity;

                var updateInfo = new WcfToolChangeUpdate(
                    mTool.Id,
                    mTool.ToolInfo);

                // Routed using the tool's device location and the optional local location, which
                // is -1 when not given.
                ToolChangeUpdaterFactory.ExecuteUpdater(
                    mInfo,
                    updateInfo,
                    mTool.ToolInfo.DeviceLocationID,
                    mLocalLocationId);
            });
        }
    }
}
