/*
 * Maps dashboard widget kinds to widget view models, each bound to its own query of the
 * issued-tools database, and lists the default kinds in display order. WidgetManagerVM uses
 * WidgetTypes when no customization gives a layout, calls Create for each kind, and asks
 * GetHomeLocationId once for the location the dashboard starts at. The home location is the admin
 * ancestor of the device's parent location, read through a connection that is opened and disposed
 * on each call.
 */
using System.Collections.Generic;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlDevice;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Dashboard
{
    //  The widgets a device's dashboard shows, each over its query of the issued tools, and the location the dashboard starts at:
    //  the organisation the device belongs to
    public class WidgetFactoryDevice
    {
        /// <summary>
        /// The greatest number of entries a bar chart shows; each top-N query receives it.
        /// </summary>
        private const int BAR_CHART_ENTRIES = 10;

        private readonly IDeviceInfo mDeviceInfo;

        public WidgetFactoryDevice(IDeviceInfo deviceInfo)
        {
            mDeviceInfo = deviceInfo;
        }

        /// <summary>
        /// Default layout order; each kind listed here has a case in Create.
        /// </summary>
        public List<DashboardWidgetTypes> WidgetTypes { get; } = new List<DashboardWidgetTypes>
        {
            DashboardWidgetTypes.SystemStatus,
            DashboardWidgetTypes.DeviceStatusList,
            DashboardWidgetTypes.WorkLocationStatusList,
            DashboardWidgetTypes.EmployeeIssuedToolsBarGraph,
            DashboardWidgetTypes.WorkLocationsIssuedToolsBarGraph,
            DashboardWidgetTypes.DeviceIssuedToolsBarGraph,
        };

        public int GetHomeLocationId()
        {
            using (var connection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                connection.Open();
                return new LocationTreeDb(connection).GetAdminAncestorId(mDeviceInfo.EventInfo.DeviceParentLocationId);
            }
        }

        public AbstractWidgetVM Create(DashboardWidgetTypes widgetType)
        {
            switch (widgetType)
            {
                case DashboardWidgetTypes.SystemStatus:
                    return new SystemStatusWidgetVM(mDeviceInfo);
                case DashboardWidgetTypes.DeviceStatusList:
                    return new StatusListWidgetVM(mDeviceInfo, widgetType, (db, locationId) => db.GetDeviceStatusList(locationId));
                case DashboardWidgetTypes.WorkLocationStatusList:
                    return new StatusListWidgetVM(mDeviceInfo, widgetType, (db, locationId) => db.GetWorkLocationStatusList(locationId));
                case DashboardWidgetTypes.EmployeeIssuedToolsBarGraph:
                    // Employees are not locations, so selecting one of their bars navigates
                    // nowhere (false).
                    return new BarChartWidgetVM(mDeviceInfo, widgetType, db => db.GetTopEmployeesWithIssuedTools(BAR_CHART_ENTRIES), false);
                case DashboardWidgetTypes.WorkLocationsIssuedToolsBarGraph:
                    return new BarChartWidgetVM(mDeviceInfo, widgetType, db => db.GetTopWorkLocationsWithIssuedTools(BAR_CHART_ENTRIES), true);
                case DashboardWidgetTypes.DeviceIssuedToolsBarGraph:
                    return new BarChartWidgetVM(mDeviceInfo, widgetType, db => db.GetTopDevicesWithIssuedTools(BAR_CHART_ENTRIES), true);
                default:
                    // Kinds without a case give null; LoadLayout drops null results.
                    return null;
            }
        }
    }
}
