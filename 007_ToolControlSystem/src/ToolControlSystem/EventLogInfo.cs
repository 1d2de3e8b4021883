using ToolControlSystem.Wcf;

namespace ToolControlSystem
{
    /// <summary>
    /// Where a device's event logs happen: the device location, its parent, and the work location the user chose
    /// </summary>
    public class EventLogInfo
    {
        public int DeviceLocationId { get; set; }

        public int DeviceParentLocationId { get; set; }

        public int? CurrentEmployeeId { get; set; }

        public int? WorkLocationParentId { get; private set; }

        public WcfLocation WorkLocation { get; private set; }

        public WcfLocationGeneric LocationGeneric { get; private set; }

        public string WorkOrder { get; private set; }

        public void UpdateWorkLocationData(int? workLocationParentId, WcfLocation workLocation, WcfLocationGeneric locationGeneric, string workOrder)
        {
            WorkLocationParentId = workLocationParentId;
            WorkLocation = workLocation;
            LocationGeneric = locationGeneric;
            WorkOrder = workOrder;
        }
    }
}
