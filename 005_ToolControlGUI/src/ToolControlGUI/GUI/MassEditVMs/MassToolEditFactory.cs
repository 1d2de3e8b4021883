/*
 * Picks the view model that carries out a hot-link mass edit, chosen by the request's edit type.
 * Tool retirement is split further by its first target. A MultiUseMassEditTarget is supported only
 * when its target type is MasterTool, which returns the master-tool scrap view model. Every other
 * listed target type throws NotImplementedException. Any other kind of target gets the ordinary
 * tool scrap view model. The remaining supported edit types each map to one view model, which
 * receives localDeviceId. The master-tool scrap view model does not receive it. None, MiscActions
 * and CruiseLocation are rejected with NotSupportedException, and edit types missing from the
 * switch reach the final NotImplementedException.
 */
using System;
using ToolControlGUI.MasterTools;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.MassEdit;

namespace ToolControlGUI.Tools
{
    public static class MassToolEditFactory
    {
        public static ILaunchAndExecute GetHotLinkMassToolEditUpdater(HotLinkEditInfo editRequest,
            IDisplayManagerInfo info, int localDeviceId = -1)
        {
            switch (editRequest.EditType)
            {
                case HotLinkMenuGroupTypes.ToolRetirement:
                    // Only the first target is inspected, so its kind decides the view model for
                    // the whole request.
                    if (editRequest.EditTargets[0] is MultiUseMassEditTarget multiUseMassEditTarget)
                    {
                        switch (multiUseMassEditTarget.TargetType)
                        {
                            case HotLinkObjectTypes.None:
                            case HotLinkObjectTypes.Set:
                            case HotLinkObjectTypes.Cabinet:
                            case HotLinkObjectTypes.ToolBox:
                            case HotLinkObjectTypes.Inventory:
                            case HotLinkObjectTypes.OffPremises:
                            case HotLinkObjectTypes.LocationAsset:
                            case HotLinkObjectTypes.ActiveSet:
                            case HotLinkObjectTypes.InactiveSet:
                            case HotLinkObjectTypes.ActiveInventory:
                            case HotLinkObjectTypes.InactiveInventory:
                            case HotLinkObjectTypes.ActiveCustody:
                            case HotLinkObjectTypes.IssuedTool:
                            case HotLinkObjectTypes.Person:
                            case HotLinkObjectTypes.Service:
                            case HotLinkObjectTypes.EmployeeServices:
                            case HotLinkObjectTypes.PersonTool:
                            case HotLinkObjectTypes.EmployeeLocations:
                            case HotLinkObjectTypes.BlackBoxes:
                            case HotLinkObjectTypes.UserActivity:
                            case HotLinkObjectTypes.LowStockList:
                            case HotLinkObjectTypes.Notifications:
                            case HotLinkObjectTypes.EmployeeServiceToolClassView:
                            case HotLinkObjectTypes.EmployeeServiceBulkView:
                            case HotLinkObjectTypes.ToolReport:
                            case HotLinkObjectTypes.StaffedArea:
                            case HotLinkObjectTypes.ReportsMenu:
                            case HotLinkObjectTypes.PersonalTools:
                            case HotLinkObjectTypes.ActivePersonal:
                            case HotLinkObjectTypes.InactivePersonal:
                            case HotLinkObjectTypes.ActivityList:
                            case HotLinkObjectTypes.StaffedAreaLgc:
                            case HotLinkObjectTypes.ToolStaffing:
                                // The exception message carries the edit type, here
                                // ToolRetirement, not the target type that was rejected.
                                throw new NotImplementedException(editRequest.EditType.ToString());
                            case HotLinkObjectTypes.MasterTool:
                                return new MassMasterToolScrapVM(editRequest, info);
                        }

                        // Target type values that are not listed in the inner switch end here.
                        throw new NotImplementedException(editRequest.EditType.ToString());
                    }

                    // Targets that are not multi-use are scrapped as ordinary tools, with the
                    // local device id passed on.
                    return new MassToolScrapVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.ToolStatusUpdate:
                    return new MassToolStatusUpdateVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.DeliverTools:
                    return new MassToolDeliveryVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.CompleteProcess:
                    return new MassCompleteProcessVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.MoveHomeLocation:
                    return new MassMoveHomeLocationVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.PrintTags:
                    return new MassToolPrintTagsVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.None:
                case HotLinkMenuGroupTypes.MiscActions:
                case HotLinkMenuGroupTypes.CruiseLocation:
                    // These edit types are explicitly refused with NotSupportedException, which
                    // keeps them apart from unknown types that throw NotImplementedException.
                    throw new NotSupportedException(editRequest.EditType.ToString());

            }

            throw new NotImplementedException(editRequest.EditType.ToString());
        }
    }
}
