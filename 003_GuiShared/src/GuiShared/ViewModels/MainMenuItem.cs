using System;
using System.Windows.Input;
using Common;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.ViewModels
{
    //  A button of a device menu: runs its action, or, when it needs a permission, runs it only for a logged-in employee
    //  who holds that permission at the device's location
    public class MainMenuItem : IMenuButtonProvider
    {
        private readonly IDeviceInfoBase mInfo;
        private readonly Action mAction;
        private readonly Permissions? mRequiredPermission;
        private readonly bool mEnabledWhenLoggedOut;

        /// <param name="writeToFile">log each use of the button</param>
        /// <param name="elevated">the action runs with raised rights (the view marks it)</param>
        public MainMenuItem(string title, Action action, ConditionLocations location, IDeviceInfoBase info, bool writeToFile = true, bool elevated = false, string shortDisplayTitle = null)
        {
            mInfo = info;
            mAction = action;
            DisplayName = title;
            ShortDisplayName = shortDisplayTitle ?? title;
            Elevated = elevated;
            SelectCommand = info.CommandFactory.Create(x => Select(), location, HandlerType.DisplayOverlay_Background, writeToFile);
        }

        /// <param name="enabledWhenLoggedOut">with nobody logged in the action runs (and checks access itself)</param>
        public MainMenuItem(string title, Permissions requiredPermission, IDeviceInfoBase info, Action action, ConditionLocations location, bool enabledWhenLoggedOut = false, string shortDisplayTitle = null)
            : this(title, action, location, info, true, false, shortDisplayTitle)
        {
            mRequiredPermission = requiredPermission;
            mEnabledWhenLoggedOut = enabledWhenLoggedOut;
        }

        public string DisplayName { get; }
        public string ShortDisplayName { get; }
        public bool Elevated { get; }
        public ICommand SelectCommand { get; }

        private void Select()
        {
            if (mRequiredPermission.HasValue && !HasRequiredPermission())
            {
                Log.Write($"Menu item {DisplayName}: {mInfo.CurrentEmployee?.DisplayName ?? "nobody"} does not hold {mRequiredPermission.Value}");
                new MessageOverlayVM(GUIStrings.InsufficientPermissions, mInfo).Launch();
                return;
            }
            mAction?.Invoke();
        }

        private bool HasRequiredPermission()
        {
            if (!mInfo.IsEmployeeLoggedIn || mInfo.CurrentEmployee == null)
            {
                return mEnabledWhenLoggedOut;
            }
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                return new ProfileDb(conn).GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, mInfo.DeviceLocation.Id)[(int)mRequiredPermission.Value];
            }
        }
    }
}
