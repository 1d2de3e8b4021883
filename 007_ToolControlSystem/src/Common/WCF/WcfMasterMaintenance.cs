/*
 * Holds a maintenance rule attached to a master tool: overdue and warning thresholds measured in
 * days, maintenance cycles, uses and issues, plus the number of days until the first due date.
 * Every threshold is nullable and null thresholds are left out of the log line. Each setter calls
 * ChangedCallback only when the stored value really changes. ConvertToNewToolMaintenance turns the
 * rule into a fresh per-tool maintenance record with its dates counted from today.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfMasterMaintenance : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int MasterToolId { get; set; }

        [DataMember]
        public int MaintenanceTypeId { get; set; }




        /// <summary>
        /// Each threshold has a backing field so its setter can compare the old and new values;
        /// assigning the same value, including null over null, fires no callback.
        /// </summary>
        private int? mOverdueDays;
        [DataMember]
        public int? OverdueDays
        {
            get => mOverdueDays;
            set
            {
                if (mOverdueDays != value)
                {
                    mOverdueDays = value;
                    // ChangedCallback is optional; when none is assigned, changes are stored
                    // silently.
                    if (ChangedCallback != null)                    
                        ChangedCallback();                    
                }
            }
        }


        private int? mOverdueMaintCycles;
        [DataMember]
        public int? OverdueMaintCycles
        {
            get => mOverdueMaintCycles;
            set
            {
                if (mOverdueMaintCycles != value)
                {
                    mOverdueMaintCycles = value;
                    if (ChangedCallback != null)                                        
                        ChangedCallback();
                }
            }
        }


        private int? mOverdueUses;
        [DataMember]
        public int? OverdueUses
        {
            get => mOverdueUses;
            set
            {
                if (mOverdueUses != value)
                {
                    mOverdueUses = value;
                    if (ChangedCallback != null)                    
                        ChangedCallback();                    
                }
            }
        }
        private int? mOverdueIssues;
        [DataMember]
        public int? OverdueIssues
        {
            get => mOverdueIssues;
            set
            {
                if (mOverdueIssues != value)
                {
                    mOverdueIssues = value;
                    if (ChangedCallback != null) 
                        ChangedCallback();
                }
            }
        }


        private int? mWarningDays;
        [DataMember]
        public int? WarningDays
        {
            get => mWarningDays;
            set
            {
                if (mWarningDays != value)
                {
                    mWarningDays = value;
                    if (ChangedCallback != null)                    
                        ChangedCallback();                   
                }
            }
        }


        private int? mWarningMaintCycles;
        [DataMember]
        public int? WarningMaintCycles
        {
            get => mWarningMaintCycles;
            set
            {
                if (mWarningMaintCycles != value)
                {
                    mWarningMaintCycles = value;
                    if (ChangedCallback != null)                    
                        ChangedCallback();                    
                }
            }
        }


        private int? mWarningUses;
        [DataMember]
        public int? WarningUses
        {
            get => mWarningUses;
            set
            {
                if (mWarningUses != value)
                {
                    mWarningUses = value;
                    if (ChangedCallback != null)
                        ChangedCallback();
                }
            }
        }

        /// <summary>
        /// toolId defaults to -1, so a record built without one carries that value until a caller
        /// sets it.
        /// </summary>
        public WcfToolMaintenance ConvertToNewToolMaintenance(int toolId = -1)
        {
            var toolMaint = new WcfToolMaintenance
            {
                ToolId = toolId,
                MasterMaintenanceId = Id
            };

            // Dates are set only when both OverdueDays and InitialOverdueDays are present;
            // otherwise DueDate and WarningDate are not assigned here.
            if (OverdueDays != null)
            {
                if (InitialOverdueDays != null)
                {
                    // DateTime.Now.Date drops the time of day, so the due date lands on local
                    // midnight InitialOverdueDays days from today; for example, 30 gives midnight
                    // 30 days ahead.
                    toolMaint.DueDate = DateTime.Now.Date.AddDays(InitialOverdueDays.Value);
                    if (WarningDays != null)
                    {
                        // The warning date lies WarningDays before the due date: with
                        // InitialOverdueDays 30 and WarningDays 7 it falls 23 days from today.
                        toolMaint.WarningDate = toolMaint.DueDate - TimeSpan.FromDays(WarningDays.Value);
                    }
                }
            }
            return toolMaint;
        }

        private int? mWarningIssues;
        [DataMember]
        public int? WarningIssues
        {
            get => mWarningIssues;
            set
            {
                if (mWarningIssues != value)
                {
                    mWarningIssues = value;
                    if (ChangedCallback != null)                    
                        ChangedCallback();                    
                }
            }
        }

        /// <summary>
        /// Days from creation until the first due date, as read by ConvertToNewToolMaintenance.
        /// </summary>
        private int? mInitialOverdueDays;
        [DataMember]
        public int? InitialOverdueDays
        {
            get => mInitialOverdueDays;
            set
            {
                if (mInitialOverdueDays != value)
                {
                    mInitialOverdueDays = value;
                    if (ChangedCallback != null)                    
                        ChangedCallback();                    
                }
            }
        }

        /// <summary>
        /// It has no DataMember, so the data contract leaves it out; it and ChangedCallback are
        /// also excluded from update and match tests.
        /// </summary>
        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public WcfCustomText CustomText { get; set; }

        /// <summary>
        /// Delegate invoked after any threshold setter stores a new value; it has no DataMember, so
        /// it is not part of the data contract.
        /// </summary>
        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public Action ChangedCallback { get; set; }

        /// <summary>
        /// Virtual, so a derived type may override it. MasterToolId is not written; Id and
        /// MaintenanceTypeId always are, and each threshold only when it is set.
        /// </summary>
        public virtual string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            logStr.Append($"{nameof(Id)} = {Id}; ");
            logStr.Append($"{nameof(MaintenanceTypeId)} = {MaintenanceTypeId}; ");

            if (OverdueDays != null) logStr.Append($"{nameof(OverdueDays)} = {OverdueDays.Value}; ");
            if (OverdueMaintCycles != null) logStr.Append($"{nameof(OverdueMaintCycles)} = {OverdueMaintCycles.Value}; ");
            if (OverdueUses != null) logStr.Append($"{nameof(OverdueUses)} = {OverdueUses.Value}; ");
            if (OverdueIssues != null) logStr.Append($"{nameof(OverdueIssues)} = {OverdueIssues.Value}; ");
            if (WarningDays != null) logStr.Append($"{nameof(WarningDays)} = {WarningDays.Value}; ");
            if (WarningMaintCycles != null) logStr.Append($"{nameof(WarningMaintCycles)} = {WarningMaintCycles.Value}; ");
            if (WarningUses != null) logStr.Append($"{nameof(WarningUses)} = {WarningUses.Value}; ");
            if (WarningIssues != null) logStr.Append($"{nameof(WarningIssues)} = {WarningIssues.Value}; ");
            if (InitialOverdueDays != null) logStr.Append($"{nameof(InitialOverdueDays)} = {InitialOverdueDays.Value}; ");
            return logStr.ToString();
        }
    }
}
