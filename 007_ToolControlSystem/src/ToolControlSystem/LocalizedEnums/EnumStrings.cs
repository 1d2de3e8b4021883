/*
 * Looks up localised display text for a few enum values from the embedded EnumStrings resources,
 * in the manner of a generated resource class. Each property asks the shared ResourceManager for
 * the key that matches its own name, using Culture. While Culture is null, the current UI culture
 * applies.
 */
using System.Globalization;
using System.Resources;

namespace ToolControlSystem.LocalizedEnums
{
    public class EnumStrings
    {
        private static ResourceManager mResourceManager;
        private static CultureInfo resourceCulture;

        public static ResourceManager ResourceManager
        {
            get
            {
                // Created on first use and then reused by every lookup; the base name must match
                // the embedded resource's namespace and file name.
                if (mResourceManager == null)
                {
                    mResourceManager = new ResourceManager("ToolControlSystem.LocalizedEnums.EnumStrings", typeof(EnumStrings).Assembly);
                }
                return mResourceManager;
            }
        }

        /// <summary>
        /// Null by default; because it is static, setting it changes the language of every property
        /// below for all callers.
        /// </summary>
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// When a key is missing from the resources, GetString returns null rather than throwing.
        /// </summary>
        public static string HotLinkTargetTypes_DashboardTab => ResourceManager.GetString("HotLinkTargetTypes_DashboardTab", resourceCulture);
        public static string HotLinkTargetTypes_EmployeesTab => ResourceManager.GetString("HotLinkTargetTypes_EmployeesTab", resourceCulture);
        public static string HotLinkTargetTypes_GroupsTab => ResourceManager.GetString("HotLinkTargetTypes_GroupsTab", resourceCulture);
        public static string HotLinkTargetTypes_LocationsTab => ResourceManager.GetString("HotLinkTargetTypes_LocationsTab", resourceCulture);
        public static string HotLinkTargetTypes_ToolsTab => ResourceManager.GetString("HotLinkTargetTypes_ToolsTab", resourceCulture);
        public static string ReportHeadersEnum_PocketTolerance => ResourceManager.GetString("ReportHeadersEnum_PocketTolerance", resourceCulture);
        public static string ReportTypes_NotificationDiagnostics => ResourceManager.GetString("ReportTypes_NotificationDiagnostics", resourceCulture);
        public static string ReportTypes_PendingUpdate => ResourceManager.GetString("ReportTypes_PendingUpdate", resourceCulture);
        public static string ReportTypes_ReportsDiagnostics => ResourceManager.GetString("ReportTypes_ReportsDiagnostics", resourceCulture);
        public static string SoundFiles_AttendantAccessGranted => ResourceManager.GetString("SoundFiles_AttendantAccessGranted", resourceCulture);
    }
}
