/*
 * Pairs a module item with its compartment record and classifies the pair; the delivery and
 * drop-off checks require a positive module address, while the empty-inventory check looks only at
 * the compartment.
 */
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub;

public class CompartmentDisplay
{
    public CompartmentDisplay(FxModuleItem module, WcfCompartment compartment)
    {
        Module = module;
        Compartment = compartment;
    }

    public WcfCompartment Compartment { get; set; }

    public FxModuleItem Module { get; set; }

    public bool IsDeliveryCandidate()
    {
        return Module.ItemType.IsDeliveryCandidate() && Compartment?.Type == CompartmentTypes.Magazine && Module.Address > 0;
    }

    //  a compartment tools can be dropped off into: a drop-off compartment or the drop chute
    public bool IsDropOffCandidate()
    {
        // A drop chute qualifies even when it has no compartment record.
        return Module.Address > 0
               && (Module.ItemType == FxModuleItemTypes.DropChute || Compartment?.Type.SupportsToolsInProcess() == true);
    }

    public bool IsEmptyInventoryCompartment()
    {
        // A null compartment fails the property pattern before ToolID is read.
        return Compartment is { Type: CompartmentTypes.Inventory } && Compartment.ToolID == null;
    }
}
