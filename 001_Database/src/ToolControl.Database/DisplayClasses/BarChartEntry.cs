using System.Collections.Generic;
using ToolControlSystem.Enums;

namespace ToolControl.Database.DisplayClasses
{
    /// <summary>
    /// A bar of a dashboard bar chart: the object, its value and the chart's largest value (the full bar)
    /// </summary>
    public class BarChartEntry : HotLinkListProviderBase
    {
        public BarChartEntry(int id, string name, int homeId, int value, int maxValue, HotLinkTargetTypes type)
            : this(id, name, homeId, value, maxValue, new List<HotLinkTargetTypes> { type })
        {
        }

        public BarChartEntry(int id, string name, int homeId, int value, int maxValue, List<HotLinkTargetTypes> types)
            : base(types, id, name, homeId)
        {
            Value = value;
            MaxValue = maxValue;
        }

        public int Value { get; }

        public int MaxValue { get; }
    }
}
