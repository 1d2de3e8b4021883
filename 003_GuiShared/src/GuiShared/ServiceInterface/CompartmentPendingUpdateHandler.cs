using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    //  Sends the service the compartments a device changed (COMPARTMENT pending updates: a compartment number at the device's location;
    //  one no longer there goes as a deletion), gives the compartments the service's ids and clears those pending updates
    public static class CompartmentPendingUpdateHandler
    {
        public static void Execute(DbConnection dbConnection, PendingUpdateDb pendingUpdateDb, IDeviceService deviceService)
        {
            var pending = pendingUpdateDb.GetAllOfType(PendingUpdateTypes.COMPARTMENT);
            var getter = new WcfCompartmentGetter(dbConnection);
            var updates = pending.Select(p => (p.LocationId, CompartmentNumber: p.UpdateId)).Distinct().Select(key =>
            {
                var compartment = getter.GetByDeviceLocationAndCompartmentNumber(key.LocationId, key.CompartmentNumber);
                return compartment != null
                    ? new WcfCompartmentUpdate(compartment, false)
                    : new WcfCompartmentUpdate(new WcfCompartment(0, key.LocationId, CompartmentTypes.Tool, key.CompartmentNumber, null), true);
            }).ToList();
            var saved = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => deviceService.CompartmentUpdates(updates));
            var compartmentDb = new CompartmentDb(dbConnection);
            foreach (var update in saved.Where(s => !s.IsDeleting))
            {
                var local = getter.GetByDeviceLocationAndCompartmentNumber(update.LocationID, update.CompartmentNumber);
                if (local != null && local.ID != update.ID)
                {
                    compartmentDb.RemapId(local.ID, update.ID);
                }
            }
            pending.ForEach(pendingUpdateDb.Delete);
        }
    }
}
