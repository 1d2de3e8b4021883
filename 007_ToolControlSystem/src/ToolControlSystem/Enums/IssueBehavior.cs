using System.ComponentModel;
using ToolControlSystem.Globalization;
using ToolControlSystem.ModelClasses;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum IssueBehavior
    {
        Durable,
        Kit,
        Consumable,
        ReturnableConsumable,
        Device,
    }
}
