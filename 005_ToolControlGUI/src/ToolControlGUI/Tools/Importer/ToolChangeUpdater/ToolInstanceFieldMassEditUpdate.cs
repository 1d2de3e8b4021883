/*
 * Holds pending customer-id and serial-number changes for one tool and turns them into a
 * WcfToolChangeUpdate. A null FieldUpdate leaves that field as in PreviousTool. A FieldUpdate that
 * is present is applied even if its value is null, so the wrapper, not its value, marks a change.
 */
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    public class ToolInstanceFieldMassEditUpdate : AbstractToolChangeUpdateMassEditUpdate
    {
        public ToolInstanceFieldMassEditUpdate(WcfTool previousTool)
        {
            PreviousTool = previousTool;
        }

        public WcfTool PreviousTool { get; }
        public override int ToolId => PreviousTool.ID;

        public override WcfToolChangeUpdate GetToolChangeUpdate()
        {
            // A new WcfTool is built from PreviousTool, and only fields with a FieldUpdate are
            // overwritten on it.
            var updatedTool = new WcfTool(PreviousTool);

            if (CustomerIdUpdate != null)
                updatedTool.CustomerID = CustomerIdUpdate.UpdateValue;

            if (SerialNumberUpdate != null)
                updatedTool.SerialNumber = SerialNumberUpdate.UpdateValue;

            return new WcfToolChangeUpdate(ToolId, updatedTool, null, null, null, null, null, null);
        }

        public FieldUpdate<string> CustomerIdUpdate { get; set; }
        public FieldUpdate<string> SerialNumberUpdate { get; set; }

        public class FieldUpdate<T_FIELD>
        {
            public FieldUpdate(T_FIELD updateValue)
            {
                UpdateValue = updateValue;
            }

            public T_FIELD UpdateValue { get; set; }
        }
    }
}
