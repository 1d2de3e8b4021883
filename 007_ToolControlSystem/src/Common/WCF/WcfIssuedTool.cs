/*
 * Carries a tool issue record and a request to change it. WcfIssuedTool names the tool, the
 * employee, an optional location, generic id and work order, the issue time, a transit flag and a
 * quantity. Copy gives a member-by-member duplicate and LogInfo a one-line summary.
 * WcfIssuedToolUpdate wraps such a record with the acting employee, the quantities to issue and to
 * return, and an admin override flag, all set through its constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfIssuedTool : ILoggable
    {
        [DataMember]
        [ExcludeFromUpdateTest]
        public int ToolId { get; set; }

        [DataMember]
        [ExcludeFromUpdateTest]
        public int LoggingToolId { get; set; }

        /// <summary>
        /// Excluded from both update and match tests, unlike ToolId and LoggingToolId, which are
        /// excluded from update tests only.
        /// </summary>
        [DataMember]
        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public IssueBehavior IssueBehavior { get; set; }

        [DataMember]
        public int EmployeeId { get; set; }

        [DataMember]
        [IsDbNullable()]
        public int? LocationId { get; set; }

        [DataMember]
        [IsDbNullable()]
        public int? GenericId { get; set; }

        [DataMember]
        [IsDbNullable()]
        public string WorkOrder { get; set; }

        [DataMember]
        public DateTime IssuedTime { get; set; }

        [DataMember]
        public bool InTransit { get; set; }

        [DataMember]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Copies each member one by one; WorkOrder is a string, so both copies refer to the same
        /// immutable instance, and the nullable ids carry over their value or null.
        /// </summary>
        public WcfIssuedTool Copy()
        {
            return new WcfIssuedTool
            {
                ToolId = ToolId,
                LoggingToolId = LoggingToolId,
                IssueBehavior = IssueBehavior,
                EmployeeId = EmployeeId,
                LocationId = LocationId,
                GenericId = GenericId,
                WorkOrder = WorkOrder,
                IssuedTime = IssuedTime,
                InTransit = InTransit,
                Quantity = Quantity
            };
        }

        public string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            logStr.Append($"{nameof(ToolId)} = {ToolId}; ");
            logStr.Append($"{nameof(LoggingToolId)} = {LoggingToolId}; ");
            logStr.Append($"{nameof(IssueBehavior)} = {IssueBehavior}; ");
            logStr.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            // The nullable ids and WorkOrder are written only when set, so an absent value leaves
            // no key in the log line rather than an empty one.
            if (LocationId != null) logStr.Append($"{nameof(LocationId)} = {LocationId.Value}; ");
            if (GenericId != null) logStr.Append($"{nameof(GenericId)} = {GenericId.Value}; ");
            if (WorkOrder != null) logStr.Append($"{nameof(WorkOrder)} = {WorkOrder}; ");
            logStr.Append($"{nameof(IssuedTime)} = {IssuedTime}; ");
            logStr.Append($"{nameof(InTransit)} = {InTransit}; ");
            logStr.Append($"{nameof(Quantity)} = {Quantity}; ");

            return logStr.ToString();
        }
    }

    [Serializable]
    [DataContract]
    public class WcfIssuedToolUpdate : ILoggable
    {
        [DataMember]
        public WcfIssuedTool IssuedTool { get; set; }

        [DataMember]
        public int EmployeeId { get; set; }

        [DataMember]
        public decimal QuantityToIssue { get; set; }

        [DataMember]
        public decimal QuantityToReturn { get; set; }

        [DataMember]
        public bool IsAdminOverride { get; set; }

        /// <summary>
        /// isAdminOverride defaults to false, so callers that omit it make an ordinary request.
        /// </summary>
        public WcfIssuedToolUpdate(WcfIssuedTool issuedTool, int employeeId, decimal quantityToIssue, 
                                    decimal quantityToReturn, bool isAdminOverride = false)
        {
            IssuedTool = issuedTool;
            EmployeeId = employeeId;
            QuantityToIssue = quantityToIssue;
            QuantityToReturn = quantityToReturn;
            IsAdminOverride = isAdminOverride;
        }

        public string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            // The override marker is written first, so it leads the log line ahead of the nested
            // record's fields.
            if (IsAdminOverride)
                logStr.Append(" -- AdminOverride -- ");

            // A null IssuedTool is skipped, leaving just the employee and the two quantities.
            if (IssuedTool != null) logStr.Append(IssuedTool.LogInfo());
            logStr.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");

            logStr.Append($"{nameof(QuantityToIssue)} = {QuantityToIssue}; ");
            logStr.Append($"{nameof(QuantityToReturn)} = {QuantityToReturn}; ");

            return logStr.ToString();
        }
    }
}
