/*
 * Bit flags for conditions a view can show, so several fit in one value: IndicatorIssued |
 * InTransit is 4 + 256 = 260.
 */
using System;

namespace ToolControlSystem.Enums
{
    [Flags]
    public enum ConditionViewTypes
    {
        NoCondition = 0,

        KitOrphan = (1 << 0),

        IndicatorIssuedConsumable = (1 << 1),

        IndicatorIssued = (1 << 2),

        IndicatorMaintenanceWarned = (1 << 3),

        KitBelowMinQuantity = (1 << 4),

        KitNeedsInstance = (1 << 5),

        WaitingForCourier = (1 << 6),

        WaitingForEmployee = (1 << 7),

        InTransit = (1 << 8),

        IndicatorMaintenanceAlert = (1 << 9),

        IndicatorAlert = (1 << 10),

        IndicatorMgdOut_Maint = (1 << 11),

        IndicatorMgdOut = (1 << 12),
        /// <summary>
        /// Zero alias of NoCondition, so HasFlag(Normal) is true for every value; test for it with
        /// == instead.
        /// </summary>
        Normal = NoCondition,
    }
}
