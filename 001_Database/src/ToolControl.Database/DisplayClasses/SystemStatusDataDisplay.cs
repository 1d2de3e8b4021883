namespace ToolControl.Database.DisplayClasses
{
    /// <summary>
    /// The dashboard's system status: the quantity issued, the employees and devices that have issued tools, the issued tools
    /// with an alert and the quantity issued that is managed out of box
    /// </summary>
    public class SystemStatusDataDisplay
    {
        public int ToolsIssued { get; set; }

        public int UsersWithIssued { get; set; }

        public int DevicesWithIssued { get; set; }

        public int ToolsIssuedAlerts { get; set; }

        public int ToolsIssuedManagedOutOfBox { get; set; }
    }
}
