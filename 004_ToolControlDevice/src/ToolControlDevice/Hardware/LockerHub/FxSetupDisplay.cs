/*
 * Pairs each module item of the setup with the flex hub compartment whose number equals the item's
 * address. The pairing is done once, at construction, and the properties below answer questions
 * about that result.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub
{
    //  The hub's module items joined with the device's compartments (a flex hub compartment's number is its item's address)
    public class FxSetupDisplay
    {
        public FxSetupDisplay(FxSetupInfo setupInfo, List<WcfCompartment> compartments)
        {
            SetupInfo = setupInfo;
            // Items without such a compartment get a null Compartment; when several compartments
            // match, the first one wins.
            CompartmentDisplays = setupInfo.GetListOfModuleItems()
                .Select(m => new CompartmentDisplay(m, compartments.FirstOrDefault(c =>
                    WcfCompartment.IsCompartmentNumberFlexHub(c.CompartmentNumber) && c.CompartmentNumber == m.Address)))
                .ToList();
        }

        public FxSetupInfo SetupInfo { get; }

        public List<CompartmentDisplay> CompartmentDisplays { get; }

        /// <summary>
        /// Drop-off here means a compartment whose type supports tools in process.
        /// </summary>
        public bool HasDropOffCompartments => CompartmentDisplays.Any(cd => cd.Compartment != null && cd.Compartment.Type.SupportsToolsInProcess());

        public bool HasInventoryCompartments => CompartmentDisplays.Any(cd => cd.Compartment?.Type == CompartmentTypes.Inventory);

        public IEnumerable<FxModuleItem> FilterModuleItemsByType(FxModuleItemTypes type)
        {
            return SetupInfo.FilterModuleItemsByType(type);
        }
    }
}
