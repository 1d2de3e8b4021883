using System;

namespace ToolControlSystem
{
    /// <summary>
    /// The service's licence, as read from the licence file
    /// </summary>
    [Serializable]
    public partial class LicenseInfo
    {
        public DateTime? ServiceDemoExpiration { get; set; }

        public bool IsServiceDemoExpired => ServiceDemoExpiration.HasValue && ServiceDemoExpiration.Value < DateTime.UtcNow;
    }
}
