/*
 * An item a list filter can select: ReportListFilter matches items by Id and sends each selected
 * Id as an int parameter.
 */
using System.Runtime.Serialization;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class ReportFilterItem
    {
        public ReportFilterItem(int id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        [DataMember]
        public int Id { get; private set; }

        [DataMember]
        public string DisplayName { get; private set; }
    }
}
