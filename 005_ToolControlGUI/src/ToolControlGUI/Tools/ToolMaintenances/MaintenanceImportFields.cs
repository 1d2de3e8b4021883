namespace ToolControlGUI.Tools.ToolMaintenances
{
    //  The fields a column of a tool maintenance import can fill
    public enum MaintenanceImportFields
    {
        ToolID,
        DueDate,
        LastMaintenanceDate,
    }
}
