/*
 * Guards admin changes made at a device. AdminLoginCheck either runs the action at once or opens a
 * badge-scan prompt whose callback looks the badge up in the database and compares it with the
 * logged-in employee. A match runs the action; any other outcome logs, calls the failure callback
 * and throws a ToolControlException coded for the case.
 */
using System;
using System.Data.Common;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ServiceInterface
{
    public static class ServiceHelper
    {
        //  An admin change at a device goes ahead for the logged in employee; with forceLogIn (or no one logged in) the employee
        //  scans the badge first, and only the logged in employee's badge lets it go ahead
        public static void AdminLoginCheck(IDisplayManagerInfo info, ConditionLocations location, Action postLogInAction, bool forceLogIn = false, Action logInFailedCallback = null)
        {
            // Without forceLogIn, a logged-in session is enough and no badge is asked for.
            if (info.IsEmployeeLoggedIn && !forceLogIn)
            {
                postLogInAction?.Invoke();
                return;
            }

            // Each scan runs its check through the wrapper that ErrorHandlerFactory.Get builds for
            // this location, so the exception thrown below is raised inside it.
            new UserScanRequestVM(GUIStrings.ScanBadge, badge => info.ErrorHandlerFactory.Get(() =>
            {
                WcfEmployee employee = null;
                // A blank scan skips the lookup and ends as BadgeNotScanned. A badge the database
                // does not know, or another employee's badge, ends as InvalidPermissions.
                if (!string.IsNullOrWhiteSpace(badge))
                {
                    using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
                    {
                        connection.Open();
                        employee = new EmployeeDb(connection).GetByBadge(badge);
                    }
                }

                if (info.IsEmployeeLoggedIn && employee != null && employee.Id == info.CurrentEmployee.Id)
                {
                    postLogInAction?.Invoke();
                    return;
                }

                // The log names only the employee id, never the scanned badge text.
                Log.Write($"Admin log in check failed: badge {(employee == null ? "not known" : "of employee " + employee.Id)}");
                logInFailedCallback?.Invoke();
                throw new ToolControlException(new ConditionInfo(string.IsNullOrWhiteSpace(badge) ? ConditionCodes.BadgeNotScanned : ConditionCodes.InvalidPermissions, location));
            }, location)(), info).Launch();
        }
    }
}
