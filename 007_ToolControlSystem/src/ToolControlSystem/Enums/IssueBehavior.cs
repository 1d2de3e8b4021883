/*
 * Describes how an item behaves when issued, numbered implicitly from Durable = 0 to Returnable =
 * 12, so Durable is the default value.
 */
using System.ComponentModel;
using ToolControlSystem.Globalization;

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
        IssueFromAnyLocation,
        Direct,
        KitCount,
        IssuedThirty,
        NonIssuable,
        PartialDurable,
        Personal,
        Returnable,
        /// <summary>
        /// CREATES_KIT and KIT equal Kit (1), NonReturnable and Stock_Consumable equal Consumable
        /// (2), and NoIssue equals NonIssuable (9).
        /// </summary>
        CREATES_KIT = Kit,
        KIT = Kit,
        NonReturnable = Consumable,
        Stock_Consumable = Consumable,
        NoIssue = NonIssuable,
    }
}
