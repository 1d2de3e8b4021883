namespace ToolControlSystem.Wcf
{
    //  The employee a device holds while no one is logged in; no row of the Employees table has its id
    public static class EmployeeDefaults
    {
        public static WcfEmployee EmployeeLocked { get; } = new WcfEmployee { Id = -1, LastName = "Locked" };
    }
}
