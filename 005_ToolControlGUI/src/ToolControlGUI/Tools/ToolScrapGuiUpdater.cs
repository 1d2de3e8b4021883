/*
 * Reads the tools by id, drops those already deactivated, and groups the rest by device location.
 * For each device it logs and sends one batch of change updates, each holding a copy of the tool
 * with Deactivated set. Tools 1 and 2 at device 10 and tool 3 at device 20 give two batches.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Scraps tools (as MassToolScrapVM: each is deactivated), sending the changes to the device of each
    /// </summary>
    public class ToolScrapGuiUpdater
    {
        private readonly List<int> mToolIds;

        public ToolScrapGuiUpdater(List<int> toolIds)
        {
            mToolIds = toolIds;
        }

        public void Execute(IDisplayManagerInfo info)
        {
            List<WcfTool> tools;
            using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                // Already deactivated tools are skipped, so scrapping them a second time sends
                // nothing.
                tools = new WcfToolGetter(dbConnection).FilterByPrimaryKeys(mToolIds).Where(t => !t.Deactivated).ToList();
            }
            // One batch per device, because each batch is sent with the key of a single device.
            foreach (var device in tools.GroupBy(t => t.DeviceLocationID))
            {
                Log.Write($"Scrapping tools {string.Join(", ", device.Select(t => t.ID))} at device {device.Key}");
                ToolChangeUpdaterFactory.ExecuteUpdater(info,
                    device.Select(t => new WcfToolChangeUpdate(t.ID, new WcfTool(t) { Deactivated = true })).ToList(), device.Key);
            }
        }
    }
}
