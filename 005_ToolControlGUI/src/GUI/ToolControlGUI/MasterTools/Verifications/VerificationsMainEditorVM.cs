/*
 * Combines three child editors for a verification (info, ID card and assigned master tools) and
 * turns their state into a WcfVerificationUpdate wrapped in a VerificationGuiUpdater. Saving takes
 * the verification from the info editor and the issue and return tool id lists from the tools
 * editor. Deleting sends empty tool lists. New items always use the root location id.
 */
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.GuiUpdaters;
using GuiShared;
using ToolControlSystem.Enums;
using System;
using ToolControlSystem;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationsMainEditorVM : AbstractMainEditorVM
    {
        #region Properties

        public VerificationInfoEditorVM InfoEditor { get; }

        public VerificationMasterToolsAssignedVM ToolsAssignedEditor { get; }

        public VerificationIdCardVM IdCard { get; }

        #endregion Properties

        #region Constructor

        public VerificationsMainEditorVM(IDisplayManagerInfo info) : base(info, 0)
        {
            InfoEditor = new VerificationInfoEditorVM(info);
            AddChildEditor(InfoEditor);
            IdCard = new VerificationIdCardVM(info);
            AddChildEditor(IdCard);
            ToolsAssignedEditor = new VerificationMasterToolsAssignedVM(info);
            // Each editor is registered with the base right after creation, in the order info, ID
            // card, tools.
            AddChildEditor(ToolsAssignedEditor);
        }

        #endregion Constructor
        #region Public Methods

        #region GetUpdates

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // The tool id arrays are null when nothing was toggled in the tools editor.
            WcfVerificationUpdate updateObject = new WcfVerificationUpdate
            {
                Verification = InfoEditor.GetUpdate(),
                Delete = false,
                MasterToolIdsForIssue = ToolsAssignedEditor.GetMasterToolsForIssue(),
                MasterToolIdsForReturn = ToolsAssignedEditor.GetMasterToolsForReturn()

            };
            // The info editor's new image path is passed along with the update.
            callback.Invoke(new VerificationGuiUpdater(updateObject, InfoEditor.NewImageFilePath));
        }

        public override bool CanAddRemoveSelectedItem()
        {
            // A null permission array means create and remove are not allowed.
            return mPermissions != null && mPermissions[(int)Permissions.VerificationCanCreateRemove];
        }

       public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // Restore is rejected, so past this point Delete is always true.
            if(restore) { throw new NotSupportedException("Does not support restore"); }
            WcfVerificationUpdate updateObject = new WcfVerificationUpdate
            {
                Verification = InfoEditor.GetUpdate(),
                Delete = !restore,
                MasterToolIdsForIssue = new int[] { },
                MasterToolIdsForReturn = new int[] { }
            };
            return new VerificationGuiUpdater(updateObject);
        }

        #endregion GetUpdates

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            // Every verification is placed under the root location.
            return EventLog.ROOT_LOCATION_ID;
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            // Calls the two-argument overload with the root location and null permissions, then
            // reports success immediately.
            CreateNewItem(EventLog.ROOT_LOCATION_ID, null);
            OnCreateNewResult(true);
        }

        #endregion Public Methods
    }
}
