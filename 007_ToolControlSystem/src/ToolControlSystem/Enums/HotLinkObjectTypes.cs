namespace ToolControlSystem.Enums
{
    public enum HotLinkObjectTypes
    {
        Tool = 0,
        Group,
        Employee,
        Location,
        PersonalTool,
        ToolMaintenance,
        EmployeeSignature,
        MasterTool
    }
}
