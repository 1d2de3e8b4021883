/*
 * Wraps a tracking bag received from the service so it can be shown like a single tool row. The
 * constructor works out a sorted compartment list, a tool count label and a responsible/issued
 * employee description once, and the display properties then read those stored strings. A
 * companion extension collects the compartments used across several bags.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ToolControl.Database.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.InProcess {
    public class ToolDisplayBag : IToolDisplay<IToolStatusDisplay> {
        private readonly WcfTrackingBag mTrackingBag;
        private readonly string mToolCountString;
        private readonly string mCompartmentString;

        public string BagTag => mTrackingBag.Tag; 
        
        public List<WcfToolInProcess> ToolsInProcess => mTrackingBag.ToolsInProcess;
        public int NumberOfToolsInBag { get; }

        public ToolDisplayBag(WcfTrackingBag trackingBag) {
            mTrackingBag = trackingBag;
            // Compartments are de-duplicated and sorted before joining, so compartments 3, 1, 3
            // give "1, 3".
            mCompartmentString = string.Join(", ",
                mTrackingBag.ToolsInProcess.Select(tip => tip.Compartment).Distinct().OrderBy(c => c));
            // The count comes from the bag's own NumberOfToolsInProcess value rather than from
            // counting ToolsInProcess, and it also decides whether the employee description below
            // is built.
            NumberOfToolsInBag = mTrackingBag.NumberOfToolsInProcess;
            mToolCountString = $"{NumberOfToolsInBag} {GUIStrings.Tools}";
            // With zero tools this block is skipped and IssuedToolDescriptionString stays null.
            if (NumberOfToolsInBag > 0) {
                // One name per distinct responsible employee id, taking the display name from the
                // first tool in each group.
                var responsibleEmployees = mTrackingBag.ToolsInProcess
                    .GroupBy(tip => tip.RespEmpId)
                    .Select(emp => new WcfNameId(emp.Key, emp.First().RespEmpDisplayName)).ToList();
                // A tool may have no issued-to employee, so nulls are dropped before
                // de-duplicating by Id.
                var issuedToEmployees = mTrackingBag.ToolsInProcess
                    .Select(tip => tip.IssuedToEmp)
                    .Where(emp => emp != null)
                    .GroupBy(emp => emp.Id)
                    .Select(emp => emp.First()).ToList();
                var supervisor = string.Join(", ", responsibleEmployees.Select(n => n.DisplayName));
                var issued = string.Join(", ", issuedToEmployees.Select(n => n.DisplayName));

                // The issued names are added in brackets only when they differ from the supervisor
                // names: supervisor "A" with issued "B" gives "A (<Issued text>: B)", while issued
                // "A" or no issued names give just "A".
                IssuedToolDescriptionString = supervisor == issued || string.IsNullOrEmpty(issued)
                    ? $"{supervisor}"
                    : $"{supervisor} ({GUIStrings.Issued}: {issued})";
            }
        }

        /// <summary>
        /// Compartments on the first line and the bag tag on the second, e.g. "#1, 3" then "(tag)".
        /// </summary>
        public string PrimaryGridData => $"#{mCompartmentString}{System.Environment.NewLine}({BagTag})";
        public string ToolDescriptionString => mToolCountString ?? "";
        public string IssuedToolDescriptionString { get; }
        public ConditionViewTypes ConditionViewCondition => ConditionViewTypes.Normal;
        public string ConditionSort => ConditionViewCondition.SortCode();
        public bool IsPersonalTool => false;
        public string LocationInfo => null;
        /// <summary>
        /// Each read builds a new, empty collection, so a bag exposes no tool statuses.
        /// </summary>
        public ReadOnlyObservableCollection<IToolStatusDisplay> ToolStatusesCollection =>
            new ReadOnlyObservableCollection<IToolStatusDisplay>(new ObservableCollectionRange<IToolStatusDisplay>());
    }

    public static class ToolDisplayBagExtensions {
        public static List<int> GetDistinctListOfCompartments(this List<ToolDisplayBag> bags) {
            // Only tools with a compartment contribute, and duplicates within and across bags are
            // removed, but the result keeps first-seen order rather than being sorted.
            return bags.SelectMany(bag => bag.ToolsInProcess.Where(tip => tip.Compartment.HasValue).Select(tip => tip.Compartment.Value)).Distinct().ToList();
        }
    }
}
