/*
 * Holds the items a user picked for one header and turns them into an IN test over their ids.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.Serialization;
using Common;
using ToolControl.Database;
using ToolControlOperations;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// Keeps the rows whose id is one of the selected items.
    /// </summary>
    [DataContract]
    public class ReportListFilter : ReportFilterInfo
    {
        public ReportListFilter(ReportHeadersEnum header, WcfReportRequestData request, bool enableUiFeatures)
        {
            Header = header;
        }

        [DataMember]
        public ReportHeadersEnum Header { get; private set; }

        [DataMember]
        public ObservableCollectionRange<ReportFilterItem> SelectedItems { get; private set; } = new ObservableCollectionRange<ReportFilterItem>();

        /// <summary>
        /// Toggling matches items by Id, not by instance, so toggling a second item with an already
        /// selected Id removes the first one.
        /// </summary>
        public void ToggleItem(ReportFilterItem item, bool isUserAction)
        {
            if (isUserAction)
            {
                Log.Write($"User input: {Header} filter toggles {item.Id} ({item.DisplayName})");
            }

            var selected = SelectedItems.FirstOrDefault(x => x.Id == item.Id);
            if (selected != null)
            {
                SelectedItems.Remove(selected);
            }
            else
            {
                SelectedItems.Add(item);
            }
        }

        public override string GetSqlWhere(string column, string parameterName, List<DbParameter> parameters)
        {
            // An empty selection filters nothing rather than producing an empty IN list.
            if (SelectedItems.Count == 0)
            {
                return null;
            }
            // ToList runs this Select once, adding one int parameter per item. Two items under
            // @filter1 give @filter1_0 and @filter1_1 and the test column IN (@filter1_0,
            // @filter1_1).
            var names = SelectedItems.Select((x, i) =>
            {
                parameters.Add(DalFactory.GetDbParameter($"{parameterName}_{i}", SqlDbType.Int, x.Id));
                return $"{parameterName}_{i}";
            }).ToList();
            return $"{column} IN ({string.Join(", ", names)})";
        }
    }
}
