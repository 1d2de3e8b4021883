using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// What a compartment of a locker, hub or rotary tambour holds
    /// </summary>
    public enum CompartmentTypes
    {
        Tool = 0,
        Inventory = Tool,
        Flex,
        DropOff,
        External,
        Internal,
        Kit,
        Magazine,
        Normal,
        Stocked,
        RemoteVending = Stocked,
        TDrop,
    }

    public static class CompartmentTypesExtensions
    {
        /// <summary>
        /// Compartments that hold tools handed in for processing (ToolsInProcess rows point at them)
        /// </summary>
        public static bool SupportsToolsInProcess(this CompartmentTypes type)
        {
            return type == CompartmentTypes.DropOff || type == CompartmentTypes.TDrop;
        }
    }

    /// <summary>
    /// One row of the Compartments table. A rotary tambour bin's number encodes its address (EncodeTambourAddress);
    /// every other number is a flex hub compartment
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfCompartment : ILoggable
    {
        private const int TAMBOUR_FLAG = 0x40000000;

        public WcfCompartment(int id, int locationId, CompartmentTypes type, int compartmentNumber, int? toolId = null)
        {
            ID = id;
            LocationID = locationId;
            Type = type;
            CompartmentNumber = compartmentNumber;
            ToolID = toolId;
        }

        [DataMember]
        [ExcludeFromUpdateTest]
        public int ID { get; set; }

        [DataMember]
        public int LocationID { get; set; }

        [DataMember]
        public int CompartmentNumber { get; set; }

        [DataMember]
        public CompartmentTypes Type { get; set; }

        [DataMember]
        [IsDbNullable]
        public int? ToolID { get; set; }

        public WcfCompartment Clone()
        {
            return new WcfCompartment(ID, LocationID, Type, CompartmentNumber, ToolID);
        }

        public static bool IsCompartmentNumberFlexHub(int compartmentNumber)
        {
            return (compartmentNumber & TAMBOUR_FLAG) == 0;
        }

        public static int EncodeTambourAddress(int stack, int column, int shelfHeight, int binHeight, bool isSmallBin)
        {
            return TAMBOUR_FLAG | (stack << 22) | (column << 14) | (shelfHeight << 7) | (binHeight << 1) | (isSmallBin ? 1 : 0);
        }

        public static (int stack, int column, int shelfHeight, int binHeight) DecodeTambourAddress(int compartmentAddress)
        {
            return ((compartmentAddress >> 22) & 0x3F, (compartmentAddress >> 14) & 0xFF, (compartmentAddress >> 7) & 0x7F, (compartmentAddress >> 1) & 0x3F);
        }

        public static string FormatTambourColumnLikeSticker(int stack, int column)
        {
            return $"{stack}-{column}";
        }

        //  A compartment's number as the user reads it: a flex hub door's number, or a tambour bin's column as on its sticker and the shelf height it stands on
        public static string CompartmentNumberToString(int compartmentNumber)
        {
            if (IsCompartmentNumberFlexHub(compartmentNumber))
            {
                return compartmentNumber.ToString();
            }
            (int stack, int column, int shelfHeight, int binHeight) = DecodeTambourAddress(compartmentNumber);
            return $"{FormatTambourColumnLikeSticker(stack, column)}-{shelfHeight}";
        }

        public virtual string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(ID)} = {ID}; ");
            info.Append($"{nameof(LocationID)} = {LocationID}; ");
            info.Append($"{nameof(CompartmentNumber)} = {CompartmentNumber}; ");
            info.Append($"{nameof(Type)} = {Type}; ");
            if (ToolID != null) info.Append($"{nameof(ToolID)} = {ToolID}; ");
            return info.ToString();
        }
    }

    /// <summary>
    /// A compartment to write, or to delete (IsDeleting); ClearAllPreviousItems with IsDeleting on the only update empties the device
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfCompartmentUpdate : WcfCompartment
    {
        public WcfCompartmentUpdate(WcfCompartment compartment, bool isDeleting)
            : base(compartment.ID, compartment.LocationID, compartment.Type, compartment.CompartmentNumber, compartment.ToolID)
        {
            IsDeleting = isDeleting;
        }

        [DataMember]
        public bool IsDeleting { get; set; }

        [DataMember]
        public bool ClearAllPreviousItems { get; set; }

        public override string LogInfo()
        {
            return base.LogInfo() + $"{nameof(IsDeleting)} = {IsDeleting}; {nameof(ClearAllPreviousItems)} = {ClearAllPreviousItems}; ";
        }
    }
}
