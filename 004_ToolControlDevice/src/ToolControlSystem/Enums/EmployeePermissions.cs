namespace ToolControlSystem.Enums
{
    //  Permissions by the index a device's permission array (CurrentEmployeePermissionsAtDevice) is read with
    public static class EmployeePermissions
    {
        public const int CHANGE_TOOL_HOME_LOCATION_FROM_THIS_LOCATION = (int)Permissions.ToolCanChangeHomeLocation;
    }
}
