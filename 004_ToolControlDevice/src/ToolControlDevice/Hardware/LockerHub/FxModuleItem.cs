using System;
using System.Xml.Serialization;

namespace ToolControlDevice.Hardware.LockerHub
{
    public enum FxModuleItemTypes
    {
        FlexhubFX,
        DropChute,
        DropChuteCompartment,
        BagTagDrawer,
    }

    public static class FxModuleItemTypesExtensions
    {
        public static bool IsDeliveryCandidate(this FxModuleItemTypes type)
        {
            return type == FxModuleItemTypes.FlexhubFX;
        }

        //  A flex hub door whose compartment can be switched between holding a tool, inventory and drop-offs
        public static bool SupportsModeToggle(this FxModuleItemTypes type)
        {
            return type == FxModuleItemTypes.FlexhubFX;
        }
    }

    //  One item of a locker hub module (a compartment door, a drop chute, a drawer) at its board address
    [Serializable]
    public class FxModuleItem
    {
        [XmlAttribute]
        public FxModuleItemTypes ItemType { get; set; }

        [XmlAttribute]
        public int Address { get; set; }

        public string LogInfo()
        {
            return $"{nameof(ItemType)} = {ItemType}; {nameof(Address)} = {Address}; ";
        }
    }
}
