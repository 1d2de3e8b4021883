/*
 * Holds the data for one issued tool on the dashboard and turns it into text and hot-link menu
 * options. The constructor stores the tool, device location, work location and employee ids in
 * private fields, plus the names shown to the user. Details joins the part number, device
 * location, the formatted work-location text and the employee with the issue time into three
 * lines. GetHotLinkOptions uses the stored ids to build the GoTo links and the tool actions.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControl.Database.DisplayClasses
{
    public class DashboardIssuedToolDisplay : IHotLinkListProvider
    {
        private readonly string mWorkLocationName;
        private readonly string mGenericLocationName;
        private readonly DateTime mIssuedTime;
        /// <summary>
        /// Filled from the constructor's deviceLocationId. It is used as both the target and the
        /// home id of the device-location link, and as the home id of the employee link.
        /// </summary>
        private readonly int mLocationId;
        private readonly int mWorkLocationId;
        private readonly int mToolId;
        private readonly int mEmployeeId;
        private readonly string mWorkOrder;

        public DashboardIssuedToolDisplay(int toolId, string partNumber, int deviceLocationId, string deviceName, int employeeId, string employeeName, int workLocationId, string workLocationName, string genericLocationName, string workOrder, DateTime issuedTime)
        {
            mToolId = toolId;
            PartNumber = partNumber;
            mLocationId = deviceLocationId;
            DeviceLocationName = deviceName;
            mEmployeeId = employeeId;
            EmployeeName = employeeName;
            mWorkLocationId = workLocationId;
            mWorkLocationName = workLocationName;
            mGenericLocationName = genericLocationName;
            mWorkOrder = workOrder;
            mIssuedTime = issuedTime;
        }
        /// <summary>
        /// Builds three newline-separated lines, for example "P-100 (Crib A)", then the localized
        /// issued label with the work-location text, then "Name @ " plus the issue time converted
        /// to local time.
        /// </summary>
        public string Details => $"{PartNumber} ({DeviceLocationName})\n" +
                                 $"{ToolControlSystem.LocalizedText.GUIStrings.Issued}: {ToolControlSystem.DisplayClasses.IssuedToolDisplay.FormatWorkLocationInfoString(mWorkLocationName, mGenericLocationName, mWorkOrder)}\n" +
                                 $"{EmployeeName} @ {mIssuedTime.ToLocalTime()}";
        public string DeviceLocationName { get; }
        public string EmployeeName { get; }
        public string PartNumber { get; }

        /// <summary>
        /// A multi-selection gets only the four tool actions. A single selection first gets four
        /// GoTo links, so the list holds eight options.
        /// </summary>
        public List<ToolControlSystem.DisplayClasses.HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var options = new List<ToolControlSystem.DisplayClasses.HotLinkOption>();

            if (isSingleSelection)
            {
                // Tool links pass -1 as the last id, while location links repeat the location id
                // there.
                options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Tool, mToolId, -1));
                options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Location, mLocationId, mLocationId));
                options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Location, mWorkLocationId, mWorkLocationId));
                // The employee link carries the device location id, not the work location id, as
                // its last id.
                options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.GoTo, HotLinkObjectTypes.Employee, mEmployeeId, mLocationId));
            }

            // These four actions are added whether or not the selection is single.
            options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.Checkout, HotLinkObjectTypes.Tool, mToolId, -1));
            options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.Force, HotLinkObjectTypes.Tool, mToolId, -1));
            options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.ManageOut, HotLinkObjectTypes.Tool, mToolId, -1));
            options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.Dispose, HotLinkObjectTypes.Tool, mToolId, -1));

            return options;
        }

    }
}
