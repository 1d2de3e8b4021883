namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Ids of the maintenance types every service database starts with
    /// </summary>
    public enum MaintenanceTypes
    {
        Calibration = 1,
        Inspection = 2,
    }
}
