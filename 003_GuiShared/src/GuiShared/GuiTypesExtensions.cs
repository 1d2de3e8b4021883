using ToolControlSystem.Enums;

namespace GuiShared
{
    public static class GuiTypesExtensions
    {
        //  A service call refused for want of an admin session can ask the user to log in as admin
        public static bool SupportsAutoAdminLoginPrompt(this GuiTypes guiType)
        {
            return guiType == GuiTypes.AdminClient;
        }

        //  Employees are imported from a spreadsheet in the admin client only
        public static bool SupportsEmployeeSpreadsheetImport(this GuiTypes guiType)
        {
            return guiType == GuiTypes.AdminClient;
        }

        //  The scheduled reports and notifications of employees and groups are edited in the admin client
        public static bool SupportsSubscriptionEdit(this GuiTypes guiType)
        {
            return guiType == GuiTypes.AdminClient;
        }

        //  The kiosk devices, whose software runs the computer (drives, shutdown)
        public static bool DoesGuiTypeSoftwareControlOS(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.Device:
                case GuiTypes.ToolCrib:
                case GuiTypes.LockerHub:
                case GuiTypes.Portal:
                case GuiTypes.ControlledAccessBox:
                case GuiTypes.RotaryTambour:
                    return true;
                default:
                    return false;
            }
        }

        //  The programs whose lists offer hot-link menus: the admin client and the tool crib
        public static bool SupportsHotLinks(this GuiTypes guiType)
        {
            return guiType == GuiTypes.AdminClient || guiType == GuiTypes.ToolCrib;
        }

        //  Only the admin client has tabs a hot link can open
        public static bool SupportsHotLinkTabNavigation(this GuiTypes guiType)
        {
            return guiType == GuiTypes.AdminClient;
        }

        //  The kiosk programs, each with its row in the Devices table
        public static bool IsInDevicesTable(this GuiTypes guiType)
        {
            return guiType.DoesGuiTypeSoftwareControlOS();
        }

        public static bool IsDevice(this GuiTypes guiType)
        {
            return guiType.IsInDevicesTable();
        }

        //  The kiosk programs keep their own device database (the device's location is the EventInfo's DeviceLocationId)
        public static bool HasDeviceDb(this GuiTypes guiType)
        {
            return guiType.IsInDevicesTable();
        }

        //  The programs with no one at a screen to pick a work location: they deliver to their own location
        public static bool AlwaysBypassWorkLocationSelection(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.Service:
                case GuiTypes.ServiceConfig:
                case GuiTypes.ToolCribLogger:
                case GuiTypes.ScanStationLogger:
                case GuiTypes.Controller:
                    return true;
                default:
                    return false;
            }
        }

        //  The programs whose scanner reads door-number bar codes (DoorCodePrefix and the door number of a locker)
        public static bool SupportsDoorNumberBarCodes(this GuiTypes guiType)
        {
            return guiType == GuiTypes.LockerHub;
        }

        //  The file the service offers as this program's software update
        public static FileTypes GetUpdateFileType(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    return FileTypes.UpdateAdminClient;
                case GuiTypes.ToolCrib:
                    return FileTypes.UpdateToolCrib;
                case GuiTypes.LockerHub:
                    return FileTypes.UpdateLockerHub;
                case GuiTypes.Portal:
                    return FileTypes.UpdatePortal;
                default:
                    return FileTypes.UpdateDevice;
            }
        }
    }
}
