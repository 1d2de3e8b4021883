/*
 * Drives the tool selection screen for returns at a locker hub, extending the shared tool-select
 * view model. It handles scanned tools that are not on the screen's list and plays a sound when a
 * scan will select a tool. An off-list scan of an issued tool that is stored in a compartment, is
 * not in a kit, and may be returned by the current user brings all of its holder's compartment
 * tools onto the screen and selects the scanned one. Other scans only announce why they were
 * refused.
 */
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlGUI.Tools.DisplayClasses;
using System.Linq;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Enums;
using GuiShared.Events;
using ToolControlGUI;
using GuiShared;
using Common.EventAggregator.Events;
using System.Collections.Generic;

namespace ToolControlDevice.Hardware.LockerHub.Return
{
    class ReturnToolSelectVM : AbstractLockerHubToolSelectVM
    {
        /// <summary>
        /// Full list of compartment tools. It is used both to find the scanned tool and to add
        /// every tool issued to the same holder.
        /// </summary>
        private readonly List<ToolDisplay> mFullToolsInCompartmentsList;

        internal ReturnToolSelectVM(IDeviceInfo info, List<ToolDisplay> tools, List<ToolDisplay> preselectedTools, List<ToolDisplay> fullToolsInCompartmentsList,
            bool supportsScanToSelect, System.Action<List<ToolDisplay>> callback, int inactivityTimeoutSeconds = 0)
            : base(info, GUIStrings.SelectForReturn, tools, preselectedTools, supportsScanToSelect, callback, inactivityTimeoutSeconds)
        {
            mFullToolsInCompartmentsList = fullToolsInCompartmentsList;
        }

        protected override void HandleOffListToolScan(ToolDisplay tool)
        {
            if (tool.IsIssued)
            {
                //only add if in a compartment, not in a kit, and belongs to checkout employee
                if (tool.CompartmentInfo != null && !tool.IsInKit)
                {
                    bool toolCanBeReturned = false;

                    // The tool can be returned when it is issued to the current employee, or when
                    // the user holds ReturnToolsCheckedOutByOtherEmployees. Otherwise the scan is
                    // dropped with no sound.
                    if (tool.IsIssuedForEmployee(Info.CurrentEmployee.Id))
                    {
                        toolCanBeReturned = true;
                    }

                    else if (mDeviceInfo.CurrentEmployeePermissionsAtDevice[(int)Permissions.ReturnToolsCheckedOutByOtherEmployees])
                    {
                        toolCanBeReturned = true;
                    }

                    if (toolCanBeReturned)
                    {
                        ToolDisplay returnTool =
                            mFullToolsInCompartmentsList.FirstOrDefault(t => t.Id == tool.Id);

                        // A returnable tool that is missing from the full compartment list is
                        // dropped without a sound.
                        if (returnTool != null)
                        {
                            Info.EventManager.GetEvent<SoundRequestEvent>()
                                .Publish(new SoundInfo(SoundFiles.EZ_InsertTool,
                                    string.Format(GUIStrings.ReturningForUserX,
                                        tool.IssuedTool.Employee.DisplayName)));

                            // Adds every compartment tool issued to the scanned tool's holder,
                            // passing false as the second argument, and then selects the scanned
                            // tool. For example, scanning one of three tools issued to another
                            // employee lists all three, with the scanned one selected.
                            NotSelectedCollection.AddRange(
                                mFullToolsInCompartmentsList.Where(t => t.IsIssuedForEmployee(tool.IssuedTool.Employee.Id) &&
                                                                        t.CompartmentInfo != null).ToList(), false);
                            SelectCommandExecute(returnTool);
                        }
                    }
                }
                else
                {
                    // Reached for issued tools that have no compartment or that sit inside a kit.
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.EZ_InsertTool,
                        GUIStrings.ToolNotAssignedToCompartment));
                }
            }
            else
            {
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.EZ_InsertTool,
                    GUIStrings.ToolIsNotIssued));
            }
        }

        protected override void OnProcessedScanWillSelect()
        {
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.EZ_SelectingTool));
        }
    }
}
