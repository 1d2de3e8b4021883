/*
 * Admin screen that offers two import actions as commands. Each command is always enabled. When
 * run, it creates a new importer for the current display info and calls its
 * StartImportProcessWithPermissionsCheck. No permission is checked here, so any gating rests with
 * the importer call. Each press builds a fresh importer, so no importer state carries over between
 * runs. GetUpdate hands its callback null, so this screen never produces an update to save.
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.AdminClient
{
    public class ImportSelectorVM : AbstractMainEditorVM
    {
        public ImportSelectorVM(IDisplayManagerInfo info)
            : base(info, 0, true)
        {
            // Both commands are built once here and exposed through get-only properties.
            ToolInstanceFieldImporterCommand = ToolInstanceFieldImporterCommandCreate();
            MkmImporterCommand = MkmImporterCommandCreate();
        }

        #region ToolInstanceFieldImporterCommand

        public ICommand ToolInstanceFieldImporterCommand { get; }

        private ICommand ToolInstanceFieldImporterCommandCreate()
        {
            return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolInstanceFieldImporterCommand, HandlerType.Standard)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => new Tools.Importer.ToolChangeUpdater.ToolInstanceFieldImporter(Info).StartImportProcessWithPermissionsCheck()
            };
        }
        #endregion

        #region MkmImporterCommand

        public ICommand MkmImporterCommand { get; }

        private ICommand MkmImporterCommandCreate()
        {
            return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.MkmImporterCommand, HandlerType.Standard)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => new Tools.Importer.ToolChangeUpdater.MasterKitManifestToolFieldImporter(Info).StartImportProcessWithPermissionsCheck()
            };
        }
        #endregion

        protected override int GetLocationIdForNewSelection(ToolControlSystem.Interfaces.IScreenObject newSelection)
        {
            throw new NotImplementedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotImplementedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // Null tells the caller there is nothing to save from this screen.
            callback(null);
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotImplementedException();
        }
    }
}
