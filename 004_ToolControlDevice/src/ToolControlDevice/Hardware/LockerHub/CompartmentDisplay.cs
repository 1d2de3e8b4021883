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

    public bool IsEmptyInventoryCompartment()
    {
        return Compartment is { Type: CompartmentTypes.Inventory } && Compartment.ToolID == null;
    }
}
