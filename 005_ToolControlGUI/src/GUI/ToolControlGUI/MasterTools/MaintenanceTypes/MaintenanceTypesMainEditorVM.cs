/*
 * Edits a selected maintenance type and starts the tool-maintenance import for it. Update objects
 * are built from the selected id plus the custom text taken from the info editor, then wrapped in
 * a MaintenanceTypeGuiUpdater. The import command builds the same kind of object, and it runs only
 * for a selected item with no unsaved changes.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.GuiUpdaters;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlSystem.Enums;
using ToolControlGUI.Tools.ToolMaintenances;

namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    public class MaintenanceTypesMainEditorVM : BaseObjectMainEditor
    {
        #region Constructor

        /// <summary>
        /// Creation is gated on the create-maintenance-type permission. The import command is built
        /// once here and exposed through a get-only property.
        /// </summary>
        public MaintenanceTypesMainEditorVM(IDisplayManagerInfo info) : base(info, Permissions.CanCreateMaintenanceType)
        {
            ImportCommand = ImportCommandCreator(info);
        }

        #region Public Methods

        protected override WcfCustomText GetCustomText(int id)
        {
            using (DbConnection dbcon = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbcon.Open();
                // A missing row yields null, and the null-conditional operator turns that into
                // null custom text.
                var maintenanceType = new WcfMaintenanceTypeGetter(dbcon).GetByPrimaryKey(id);
                return maintenanceType?.CustomText;
            }
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // Built from the selected id and the info editor's current custom text edits.
            WcfMaintenanceType toolMaintenanceType = new WcfMaintenanceType
            {
                Id = mSelectedId,
                CustomText = InfoEditor.GetCustomTextUpdate(),
                Delete = true
            };
            return new MaintenanceTypeGuiUpdater(toolMaintenanceType);
        }

        /// <summary>
        /// The callback runs synchronously with an update marked not deleted, carrying the current
        /// custom text edits.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            WcfMaintenanceType toolMaintenanceType = new WcfMaintenanceType
            {
                Id = mSelectedId,
                CustomText = InfoEditor.GetCustomTextUpdate(),
                Delete = false
            };
            callback.Invoke(new MaintenanceTypeGuiUpdater(toolMaintenanceType));
        }

        #endregion Public Methods

        #endregion Constructor

        #region Properties

        #region Import

        /// <summary>
        /// A command which starts the maintenance import for the selected maintenance type.
        /// It can only run when a maintenance type is selected and has no unsaved changes.
        /// </summary>
        public ICommand ImportCommand { get; }

        private ICommand ImportCommandCreator(IDisplayManagerInfo info)
        {
            return new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MaintenanceTypeMappingManagerImportCommand, HandlerType.Gui)
            {
                CanExecuteDelegate = x => mSelectedId >= 0 && !IsChanged,
                ExecuteDelegate = x => Import()
            };

            // A local function that captures info and reads the custom text when the command
            // executes, not when the command was created.
            void Import()
            {
                WcfMaintenanceType toolMaintenanceType = new WcfMaintenanceType
                {
                    Id = mSelectedId,
                    CustomText = InfoEditor.GetCustomTextUpdate(),
                    Delete = false
                };
                var maintenanceImporter = new ToolMaintenanceImporter(info, toolMaintenanceType);
                maintenanceImporter.StartImportProcessWithPermissionsCheck();
            }
        }

        #endregion Import

        #endregion Properties
    }
}
