/*
 * Wraps one set of admin preferences as an update that the GUI updater pipeline can log, validate
 * and apply. Applying it reads the preferences now on disk as the "previous" snapshot, writes the
 * new preferences to the preferences file, then publishes them on the event aggregator. The
 * printer-only constructor starts from the preferences file and replaces just the printer list, so
 * every other setting keeps its stored value. Validate returns an empty list, and the service-side
 * hooks do nothing.
 */
using Common;
using Common.EventAggregator;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.Printers;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;
using System.Collections.Generic;
using System.Data.Common;

namespace ToolControlGUI.AdminClient
{
    public class AdminPreferencesGuiUpdater : IGuiUpdaterManager, IGuiUpdaterManager<IDisplayManagerBase>
    {
        /// <summary>
        /// mPrevious stays null until ManageUpdate loads it, so GetPreviousInfo returns null before
        /// the first apply or after a failed read.
        /// </summary>
        private AdminPreferences mUpdate, mPrevious;

        public AdminPreferencesGuiUpdater(AdminPreferences update)
        {
            mUpdate = update;
        }

        public AdminPreferencesGuiUpdater(List<PrinterConfig> printers) : this(GetPrinterOnlyUpdate(printers))
        {
            Log.Write("Printers only update requested");
        }

        /// <summary>
        /// GetFromFile restores the preferences file from its default when it is missing, so this
        /// always has a full object to change.
        /// </summary>
        private static AdminPreferences GetPrinterOnlyUpdate(List<PrinterConfig> printers)
        {
            var preferences = AdminPreferencesFileHelper.GetFromFile();
            preferences.Printers = printers;
            return preferences;
        }

        public ConditionLocations ConditionLocation => ConditionLocations.AdminPreferencesUpdateReceived;

        public string GetPreviousInfo()
        {
            return mPrevious?.LogInfo();
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo();
        }

        public string GetUpdateType()
        {
            return "AdminPreferencesGuiUpdater";
        }

        public void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs = false)
        {
            // The snapshot is taken only once per instance. A second ManageUpdate keeps the first
            // snapshot rather than reading back what the first call saved.
            if (mPrevious == null)
            {
                try
                {
                    mPrevious = AdminPreferencesFileHelper.GetFromFile();
                }
                catch
                {
                    // A failed read is logged and swallowed so the save below still runs.
                    // mPrevious stays null and the read is tried again on the next call.
                    Log.Write(Log.Type.Error, "Failed to load previous admin preferences");
                }
            }

            // The file is written before the event is published. With a null aggregator the update
            // is only saved.
            AdminPreferencesFileHelper.SaveToFile(mUpdate);
            eventAggregator?.GetEvent<AdminPreferencesUpdateEvent>().Publish(mUpdate);
        }

        public void SendUpdateToService(IDisplayManagerBase info)
        {
            //nothing to do here
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>();
        }

        public void ValidateUpdate(IDisplayManagerBase info)
        {
            //nothing to do here
        }

        public void ValidateUpdate(DbConnectionStringBuilder dbConnectionString)
        {
            //nothing to do here
        }
    }
}
