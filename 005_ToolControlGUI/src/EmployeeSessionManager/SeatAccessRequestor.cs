/*
 * Sends seat attendant and seat session requests to the service, taking the service access and
 * event details from IDisplayManagerInfo. The two completion calls go through SendToService, which
 * also wraps the call in the error handler factory's handler. Attendant login and session start
 * call TryServiceOp_Exception directly.
 */
using System;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.ToolCrib
{
    public static class SeatAccessRequestor
    {
        /// <summary>
        /// The trailing () invokes the handler returned by the factory at once, so the service call
        /// runs synchronously inside it.
        /// </summary>
        private static void SendToService(IDisplayManagerInfo info, ConditionLocations conditionLocation, Action action)
        {
            info.ErrorHandlerFactory.Get(delegate
            {
                info.ServiceWrapper.TryServiceOp_Exception(conditionLocation, action);
            }, conditionLocation)();
        }

        public static void AttendantLoginRequest(IDisplayManagerInfo info)
        {
            info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.AttendantRequest, delegate
            {
                info.ServiceInterface.SeatAttendantLoginRequest(info.EventInfo.DeviceLocationId);
            });
        }

        public static void AttendantComplete(IDisplayManagerInfo info)
        {
            SendToService(info, ConditionLocations.AttendantExit, () =>
            {
                info.ServiceInterface.SeatAttendantLogoutRequest();
            });
        }

        public static void SeatSessionStart(IDisplayManagerInfo info, int sessionEmployeeId)
        {
            info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.SeatSessionStart, () =>
                {
                    // Sends the session employee with the work location, its parent, the generic
                    // location and the work order from the current event info.
                    info.ServiceInterface.SeatSessionStartRequest(sessionEmployeeId, info.EventInfo.WorkLocation, info.EventInfo.WorkLocationParentId, info.EventInfo.LocationGeneric, info.EventInfo.WorkOrder);

                });
        }

        public static void SeatSessionComplete(IDisplayManagerInfo info, string sigString)
        {
            SendToService(info, ConditionLocations.SeatSessionStop, () =>
            {
                info.ServiceInterface.SeatSessionCompleteRequest(sigString);
            });
        }
    }
}
