namespace ToolControlSystem.Wcf
{
    public static class WcfEmployeeExtensions
    {
        //  The badge the employee logs in to the service with
        public static string GetBadge(this WcfEmployee employee)
        {
            return employee.Badge;
        }
    }
}
