/*
 * Runs the database-backed steps of the log-in sequence that the base state manager calls:
 * issued-tool lock-out, biometric check, banner text and work-location choice. Each step ends by
 * calling AdvanceLogInProcess with a condition code, sometimes straight away and sometimes later
 * from a UI callback. The issued-tool check reads the local database first, then asks DbSyncer for
 * tools issued elsewhere. When that remote query cannot run, ProcessOfflineState decides the
 * outcome from the configured lock-out mode.
 */
using System;
using System.Collections.Generic;
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ServiceInterface;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
    public class LogInStateManagerDb : AbstractLogInStateManager
    {
        public LogInStateManagerDb(IDeviceInfo info, IMainHwInterface hw) : base(info, hw)
        {
        }

        /// <summary>
        /// Must end in exactly one AdvanceLogInProcess call on every path, either directly or
        /// through ProcessOfflineState or the acknowledgement callback.
        /// </summary>
        protected override void IssuedToolLockOutCheck()
        {
            // The check is skipped, and access granted, when any of three things holds: the device
            // is not at a WorkCell location, lock-out is configured as BypassAccess, or the user
            // holds the bypass permission.
            if (mInfo.DeviceLocation.LocationType != LocationTypes.WorkCell ||
                mInfo.DeviceConfig.IssuedToolLockOut == IssuedToolLockOutMode.BypassAccess ||
                mLoginPermissions[((int)Permissions.BypassToolStatusIssueLockOut)])
            {
                AdvanceLogInProcess(ConditionCodes.Ok);
                return;
            }

            // A short-lived connection reads the tool displays issued to this employee in the
            // local database. It is closed before any remote work starts.
            List<ToolControlSystem.Wcf.WcfToolDisplay> noCheckoutTransDisplayList;            
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                var displayGetter = new WcfToolDisplayGetter(connection, mInfo.UserDefinedFieldCache);
                noCheckoutTransDisplayList = displayGetter.FilterByIssuedToEmployee(mLogInData.Employee.Id);                
            }
            // In this case the remote stream is not queried and the step returns Ok.
            if (noCheckoutTransDisplayList.Count > 0)   //local lock out happened
            {
                AdvanceLogInProcess(ConditionCodes.Ok);
                return;
            }

            // don't stream tools if the device itself is offline.
            if (DeviceStatusHelper.HasStatus(mInfo, mInfo.Device.ToolId.Value, ToolStatuses.DeviceOffline))
            {
                ProcessOfflineState(ConditionCodes.UserIsOffline);
                return;
            }

            // Get tools without Employee and OutFromDeviceID
            List<WcfToolDisplay> streamedToolList = new List<WcfToolDisplay>();
            // A ToolControlException passes its own condition code on to ProcessOfflineState. Any
            // other exception is reported as UnknownError. In both cases the lock-out mode then
            // decides whether access is granted.
            try
            {
                var service = new DbSyncer(mInfo);
                streamedToolList = service.StreamWcfToolDisplay_IssuedToolLockOut(mLogInData.Employee.Id);
            }
            catch (ToolControlException tce)
            {
                Log.Write(tce);
                ProcessOfflineState(tce.Condition.Condition);                
                return;
            }
            catch (Exception ee)
            {
                Log.Write(ee);
                ProcessOfflineState(ConditionCodes.UnknownError);                
                return;
            }

            // Employee has no tools out
            if (streamedToolList.Count == 0)
            {
                AdvanceLogInProcess(ConditionCodes.Ok);
                return;
            }

            // Employee has tool(s) out from other toolControl
            Log.Write($"Employee {mLogInData.Employee.Id} ({mLogInData.Employee.DisplayName}) denied access due to issued tools from another device");
            // The denial is recorded in the event log with the issued-tool lock-out text, and an
            // error sound is played. The log-in stays pending until the tool list is acknowledged.
            mInfo.SaveEventLogToDatabase(ToolControlSystem.EventLog.Events.Device.AccessLogBuilder.AccessDeniedIssuedToolLockOut(mInfo.EventInfo, mLogInData.Employee.Id, null, GUIStrings.IssuedToolLockOut));
            mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.ErrorSound));

            // Dismissing the list calls OnCancelAcknowledged, which ends the log-in with
            // RequestCanceled.
            new ToolListInformationVM(mInfo,
                GUIStrings.AccessDeniedToolsOut,
                streamedToolList,
                OnCancelAcknowledged,
                15)
                .Launch();
        }

        /// <summary>
        /// Decides the result when the remote tool check could not run. Normal mode lets the user
        /// in. Any other mode records an access-denied event and advances with UserIsOffline.
        /// </summary>
        private void ProcessOfflineState(ConditionCodes conditionCode)
        {
            // Check lock out mode.  If normal, allow access since local
            // tool check cound not determine tools are out.
            if (mInfo.DeviceConfig.IssuedToolLockOut == IssuedToolLockOutMode.Normal)
            {
                Log.Write($"Employee {mLogInData.Employee.Id} ({mLogInData.Employee.DisplayName}) allowed access due to device being offline and issuedToolLockOut mode being normal");
                AdvanceLogInProcess(ConditionCodes.Ok);
                return;
            }

            // Otherwise deny access since the ToolCrib device was not
            // reachable and therefore could not verify if granting access was
            // really ok or would be problematic
            string conditionMessage = $"{GUIStrings.DevicesOffline} ({(int)conditionCode})";
            mInfo.SaveEventLogToDatabase(ToolControlSystem.EventLog.Events.Device.AccessLogBuilder.AccessDeniedIssuedToolLockOut(mInfo.EventInfo, mLogInData.Employee.Id, null, conditionMessage));
            mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.None, $"{SoundFiles.WarningBlipSound}. {GUIStrings.DevicesOffline}"));            
            AdvanceLogInProcess(ConditionCodes.UserIsOffline);
            Log.Write($"Employee {mLogInData.Employee.Id} ({mLogInData.Employee.DisplayName}) denied access due to service error attempting to check for issued tools");
            return;
        }

        private void OnCancelAcknowledged()
        {
            AdvanceLogInProcess(ConditionCodes.RequestCanceled);
        }

        /// <summary>
        /// The step passes only when the user holds the bypass-biometric permission. Otherwise the
        /// user hears the spoken notice and the log-in is cancelled.
        /// </summary>
        protected override void BiometricCheck()
        {
            if (!mLoginPermissions[((int)Permissions.DeviceBypassBiometricScan)])
            {
                // not yet implemented, but server side permission is enabled
                mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.None, $"Biometrics is not implemented"));
                AdvanceLogInProcess(ConditionCodes.RequestCanceled);
                return;
            }

            AdvanceLogInProcess(ConditionCodes.Ok);
        }

        /// <summary>
        /// Opens a new connection on each call. If no service parameters are found, both the banner
        /// and the font size come back null.
        /// </summary>
        protected override System.ValueTuple<string, double?> GetBannerText()
        {
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                ToolControlSystem.Wcf.WcfServiceParameters sp = new ServiceParametersDb(connection).GetServiceParameters();
                return (banner: sp?.DeviceBanner, bannerFontSize: sp?.DeviceBannerFontSize);
            }
        }

        /// <summary>
        /// The chosen location comes back asynchronously through OnWorkLocationSelectResponse,
        /// which advances the log-in.
        /// </summary>
        protected override void WorkLocationCheck()
        {
            new WorkLocationSelectManager(mInfo, mInfo.DeviceLocation.Id, mLogInData.Employee, mInfo.EventInfo.DeviceParentLocationId, OnWorkLocationSelectResponse);
        }

        /// <summary>
        /// A null employee means the selection was abandoned. Otherwise the location, generic
        /// location, work order and parent ID are saved in mLogInData before advancing, so later
        /// steps can read them.
        /// </summary>
        private void OnWorkLocationSelectResponse(ToolControlSystem.Wcf.WcfEmployee employee, int? workLocationParentId, ToolControlSystem.Wcf.WcfLocation workLocation, 
            ToolControlSystem.Wcf.WcfLocationGeneric locationGeneric, string workOrder)
        {
            if (employee != null)
            {
                mLogInData.WorkLocation = workLocation;
                mLogInData.LocationGeneric = locationGeneric;
                mLogInData.WorkOrder = workOrder;
                mLogInData.WorkLocationParentId = workLocationParentId;
                AdvanceLogInProcess(ConditionCodes.Ok);
            }
            else
            {
                AdvanceLogInProcess(ConditionCodes.RequestCanceled);
            }
        }       
    }
}
