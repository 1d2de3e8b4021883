/*
 * Checks a badge log-in against the remote service instead of the local database. Each scan is run
 * inside a please-wait overlay. The badge value is sent to the drop-off device service, and a
 * returned employee is broadcast through the base class. A missing service, a null reply or a
 * reply without an employee each end with a warning sound and no broadcast.
 */
using System;
using Common;
using GuiShared;
using GuiShared.Device.Login;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
    public class LogInPermissionCheckerService : AbstractLogInPermissionChecker
    {
        private LogInPermissionCheckerService(IDeviceInfoBase info, LogInScanRouteRequest initialBlockingRequest = null) : base(info, initialBlockingRequest)
        {            
        }

        /// <summary>
        /// Launching the overlay wraps the service round trip, so the user sees the downloading
        /// message until LogInAttemptService returns.
        /// </summary>
        protected override void CheckLogInRequest(UserScanData request)
        {            
            new PleaseWaitVM(() =>
                {
                    LogInAttemptService(request);
                },
              GUIStrings.Downloading, mInfo, ConditionLocations.LogInScanRouteRequest).Launch();            
        }
                
        private void LogInAttemptService(UserScanData request)
        {
            // Without a service interface, no remote check is possible. The user hears a warning
            // that names the connection requirement, and the attempt stops.
            if (mInfo.ServiceInterface == null)
            {
                Log.Write(Log.Type.ERROR, "No service interface available to check log in request");
                mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.WarningBlipSound, GUIStrings.ServiceConnectionRequired));
                return;
            }

            // The service interface must be an IDropOffDeviceService for this cast. The badge scan
            // value is sent as a Badge credential, with null for the third argument.
            var loginInfo = mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.LogInScanRouteRequest, () => ((IDropOffDeviceService)mInfo.ServiceInterface).LogIn(AuthenticationCredentialTypes.Badge, request.ScanValue, null), false, true);
            // A null result from the wrapper is treated as a failed log-in. The badge and its
            // source are logged so a rejected scan can be traced.
            if (loginInfo == null)
            {
                Log.Write($"Badge {request.ScanValue} from {request.ScanSource} returned null from service interface log in attempt");                                
                mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.WarningBlipSound));
                return ;
            }

            // The service can return log-in information with no employee. Only a non-null employee
            // reaches BroadcastLogInEvent.
            WcfEmployee authenticatedEmployee = loginInfo.Employee;
            if (authenticatedEmployee != null)
            {   
                BroadcastLogInEvent(request, authenticatedEmployee);               
            }
            else
            {
                Log.Write(Log.Type.WARNING, "Service returned null employee in log in information");                
                mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.WarningBlipSound));
            }                                    
        }        
    }
}
