using System;

namespace ToolControlSystem
{
    public partial class LicenseInfo
    {
        public DateTime ExpirationDate { get; set; }
        public bool AllowServiceInstallation { get; set; }
        public bool AllowToolCribInstance { get; set; }
        public DateTime? ToolCribInstanceDemoExpiration { get; set; }

        public bool IsToolCribInstanceDemoExpired => ToolCribInstanceDemoExpiration.HasValue && ToolCribInstanceDemoExpiration.Value < DateTime.UtcNow;

        //  Whole days from the given day to the last day of the licence; negative once it has expired
        public int DaysUntilExpiration(DateTime now)
        {
            return (ExpirationDate.Date - now.Date).Days;
        }
    }
}
