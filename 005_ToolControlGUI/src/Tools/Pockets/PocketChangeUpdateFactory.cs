/*
 * Chooses how a pocket change is applied and defers the work into a returned Action. A matching
 * local location uses the local database updater; otherwise the remote service updater is used.
 */
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Pockets
{
    public static class PocketChangeUpdaterFactory
    {
        public static System.Action GetUpdater(IDisplayManagerInfo info, WcfPocket update, int deviceLocationId, int? localLocationId = null)
        {
            // A null localLocationId never equals an int, so leaving it out always selects the
            // remote path.
            if (localLocationId == deviceLocationId)
            {
                return new System.Action(() => new PocketChangeLocalUpdater(update).Execute(info.CurrentEmployee.Id, info.EventManager, info.DbConnectionString, true));
            }
            else
            {
                return new System.Action(() => new PocketChangeRemoteUpdater(update, deviceLocationId).Execute(info));
            }
        }
    }
}
