/*
 * Holds one tool's maintenance records and turns them into a change update for that tool that sets
 * only maintenance changes.
 */
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    //  New maintenance dates for one tool
    public class ToolMaintenanceMassEditUpdate : AbstractToolChangeUpdateMassEditUpdate
    {
        public ToolMaintenanceMassEditUpdate(int toolId)
        {
            ToolId = toolId;
        }

        public override int ToolId { get; }
        public WcfToolMaintenance[] MaintenanceUpdates { get; set; }

        public override WcfToolChangeUpdate GetToolChangeUpdate()
        {
            return new WcfToolChangeUpdate(ToolId, maintenanceChanges: MaintenanceUpdates);
        }
    }
}
