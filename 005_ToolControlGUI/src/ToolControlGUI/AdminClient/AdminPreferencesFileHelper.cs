using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using System.Linq;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Breaks apart the disk savvy info from AdminPreferences which is normal typically in xaml.cs
    /// but in this instance is reused in two different classes one GUI and one service side.
    /// Created because the GuiUpdater classes need this savvy as well.
    /// </summary>
    public static class AdminPreferencesFileHelper
    {
        private static string GetFilePath(bool restoreFromDefaultIfDoesNotExist = false)
        {
            return new FileTypesLocator(FileTypes.AdminPreferences, restoreFromDefaultIfDoesNotExist).FullPath;
        }

        public static AdminPreferences GetFromFile()
        {
            // Only reading passes restoreFromDefaultIfDoesNotExist as true. Saving resolves the
            // same path without that flag.
            return XmlReaderSafe.ReadFromXmlFile<AdminPreferences>(GetFilePath(restoreFromDefaultIfDoesNotExist: true));
        }

        public static void SaveToFile(AdminPreferences preferences)
        {
            XmlReaderSafe.WriteToXmlFile(preferences, GetFilePath());
        }
    }
}
