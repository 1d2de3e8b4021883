using System.Collections.Generic;

namespace ToolControlSystem.Enums
{
    public static class LocationTypesExtensions
    {
        private static readonly HashSet<LocationTypes> mDeviceTypes = new HashSet<LocationTypes>
        {
            LocationTypes.OpticalToolBox, LocationTypes.RfidCabinet, LocationTypes.ToolCrib, LocationTypes.ToolCribSub,
            LocationTypes.LockerHub, LocationTypes.Portal, LocationTypes.ControlledAccessBox, LocationTypes.RotaryTambour,
            LocationTypes.SUDS, LocationTypes.VendingMachine, LocationTypes.TowerManualUnverified, LocationTypes.Tower,
            LocationTypes.TC3, LocationTypes.LD8, LocationTypes.Kiosk, LocationTypes.LD8_ASA, LocationTypes.Kiosk_ASA,
            LocationTypes.LT3, LocationTypes.LT3S, LocationTypes.Locker, LocationTypes.MachineIntegrated,
            LocationTypes.PackMule, LocationTypes.ExpressCrib, LocationTypes.Dynabox, LocationTypes.AutoDrawer,
            LocationTypes.LabSystem, LocationTypes.CheckPoint,
        };

        /// <summary>
        /// A location that is a device (it has a serial number and a Devices row)
        /// </summary>
        public static bool IsDevice(this LocationTypes type)
        {
            return mDeviceTypes.Contains(type);
        }

        /// <summary>
        /// A location that cannot hold other locations
        /// </summary>
        public static bool IsLeafOnly(this LocationTypes type)
        {
            return type.IsDevice() || type == LocationTypes.WorkLocation;
        }

        /// <summary>
        /// A location an employee or a group can have as home: one that holds other locations
        /// </summary>
        public static bool IsValidGeneralHomeLocation(this LocationTypes type)
        {
            return !type.IsLeafOnly();
        }

        /// <summary>
        /// The permission to edit a location's information: that of devices, of work locations and orders, or of the organization
        /// </summary>
        public static Permissions GetCanEditInfoPermission(this LocationTypes type)
        {
            if (type.IsDevice())
            {
                return Permissions.LocationDeviceEdit;
            }
            return type == LocationTypes.WorkLocation || type == LocationTypes.WorkOrder ? Permissions.LocationWorkEdit : Permissions.LocationOrgEdit;
        }

        /// <summary>
        /// The permission to move a location under another: devices and work locations have their own, the organization's is its edit
        /// </summary>
        public static Permissions GetChangeHomeLocationExecutePermission(this LocationTypes type)
        {
            if (type.IsDevice())
            {
                return Permissions.LocationDeviceMove;
            }
            return type == LocationTypes.WorkLocation ? Permissions.LocationWorkMove : Permissions.LocationOrgEdit;
        }

        public static bool IsParentTypeValid(this LocationTypes type, LocationTypes parentType)
        {
            return !parentType.IsLeafOnly();
        }

        /// <summary>
        /// A location a tool can have as home: a device or a location of the organisation
        /// </summary>
        public static bool IsValidToolHome(this LocationTypes type)
        {
            return type.IsDevice() || type == LocationTypes.OrgLocation;
        }

        /// <summary>
        /// A location an employee can keep as favorite: a work order or a work location
        /// </summary>
        public static bool IsValidLocationFavorite(this LocationTypes type)
        {
            return type == LocationTypes.WorkOrder || type == LocationTypes.WorkLocation;
        }

        /// <summary>
        /// A location that keeps a list of favorites for its devices: a device or a location of the organisation
        /// </summary>
        public static bool SupportsFavorites(this LocationTypes type)
        {
            return type.IsDevice() || type == LocationTypes.OrgLocation;
        }

        /// <summary>
        /// A tool home where the admin may set the issued state by hand: one that is not a device (a device reports its tools' state itself)
        /// </summary>
        public static bool SupportsToolIssuedStateAdminOverride(this LocationTypes type)
        {
            return !type.IsDevice();
        }
    }
}
