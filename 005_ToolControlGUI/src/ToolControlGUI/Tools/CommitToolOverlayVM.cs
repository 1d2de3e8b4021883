/*
 * Overlay view model around a ToolChangeVM that edits one tool at a time. The tool is either read
 * fresh from the database by id or follows the current item of a list's collection view. Save
 * sends the selected display's update through ToolChangeVM and reads the saved tool again; undo
 * reads the tool again to drop the edits. Both commands are enabled only while the display reports
 * changes. OnFinished detaches from the view and disposes ToolChangeVM, so a closed overlay is not
 * meant to be reused.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// A tool's editor (ToolChangeVM) in an overlay: one tool, or the current tool of a list, with its changes saved or undone here
    /// </summary>
    public class CommitToolOverlayVM : AbstractOverlayVM
    {
        private readonly ICollectionView mToolsView;
        private string mUserInstructions;

        protected CommitToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, bool forDeviceStatus = false,
            bool initiallySelectStatusTab = false, Action<OverlayFinishTypes> closedCallback = null)
            : base(info, 0, closedCallback)
        {
            SessionEmployee = sessionEmployee;
            // forDeviceStatus turns the first two flags off and the third on, and it forces the
            // initial status-tab flag on.
            ToolChangeVM = new ToolChangeVM(info, sessionEmployee, !forDeviceStatus, !forDeviceStatus, forDeviceStatus,
                forDeviceStatus || initiallySelectStatusTab);

            SaveChangesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CommitToolOverlay_SaveChangesCommand, HandlerType.Generic, true)
            {
                CanExecuteDelegate = x => IsChanged,
                ExecuteDelegate = x => SaveChangesCommandExecute()
            };
            UndoChangesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CommitToolOverlay_UndoChangesCommand, HandlerType.Generic, true)
            {
                CanExecuteDelegate = x => IsChanged,
                ExecuteDelegate = x => ClearChanges()
            };
            CloseCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CommitToolOverlay_CloseCommand, HandlerType.Generic, true)
            {
                ExecuteDelegate = x => HardCancel()
            };
        }

        public CommitToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, int? toolId, bool forDeviceStatus = false,
            bool initiallySelectStatusTab = false, Action<OverlayFinishTypes> closedCallback = null)
            : this(info, sessionEmployee, forDeviceStatus, initiallySelectStatusTab, closedCallback)
        {
            // A null tool id loads no tool, so IsChanged stays false.
            if (toolId.HasValue)
            {
                SelectTool(toolId.Value);
            }
        }

        public CommitToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, ICollectionView toolsView)
            : this(info, sessionEmployee)
        {
            mToolsView = toolsView;
            mToolsView.CurrentChanged += OnToolsViewCurrentChanged;
            // Called once by hand so the view's current item is shown at once, not only after the
            // next change.
            OnToolsViewCurrentChanged(null, EventArgs.Empty);
        }

        public ToolChangeVM ToolChangeVM { get; }

        public WcfEmployee SessionEmployee { get; }

        public string UserInstructions
        {
            get => mUserInstructions;
            protected set
            {
                mUserInstructions = value;
                OnPropertyChanged("UserInstructions");
            }
        }

        public ICommand SaveChangesCommand { get; }

        public ICommand UndoChangesCommand { get; }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// False when no tool is selected.
        /// </summary>
        public override bool IsChanged => ToolChangeVM.SelectedToolDisplay?.IsChanged == true;

        public override bool SupportsSaveClearChanges => true;

        public override bool SaveChanges()
        {
            if (!IsChanged)
            {
                // The result tells whether an update was sent; with no changes nothing is sent.
                return false;
            }
            SaveChangesWrapped();
            return true;
        }

        public override void ClearChanges()
        {
            // Only a stored tool (positive id) can be read again; edits to an unsaved tool are
            // kept.
            if (ToolChangeVM.SelectedToolDisplay?.Id > 0)
            {
                SelectTool(ToolChangeVM.SelectedToolDisplay.Id);
            }
        }

        protected void SaveChangesCommandExecute()
        {
            SaveChanges();
        }

        /// <summary>
        /// Saves the tool's changes and reads a tool that was already saved again (a new tool has no id here yet)
        /// </summary>
        protected virtual void SaveChangesWrapped()
        {
            var tool = ToolChangeVM.SelectedToolDisplay;
            Log.Write("Saving tool " + tool.LogInfo());
            // The update carries the current UTC time and the session employee.
            ToolChangeVM.ExecuteChangeUpdater(tool.WcfUpdate(DateTime.UtcNow, SessionEmployee));
            if (tool.Id > 0)
            {
                SelectTool(tool.Id);
            }
        }

        protected override void OnFinished()
        {
            if (mToolsView != null)
            {
                // Unsubscribed so the list view no longer drives the ToolChangeVM disposed on the
                // next line.
                mToolsView.CurrentChanged -= OnToolsViewCurrentChanged;
            }
            ToolChangeVM.Dispose();
            base.OnFinished();
        }

        private void OnToolsViewCurrentChanged(object sender, EventArgs e)
        {
            // No current item, or an item of another type, leaves the selection as it was.
            if (mToolsView.CurrentItem is ToolDisplay tool)
            {
                ToolCallbacks.AddCallbacks(Info, tool);
                ToolChangeVM.SelectedToolChanged(tool);
            }
        }

        private void SelectTool(int toolId)
        {
            ToolDisplay tool;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                // Reads by primary key, with no location filter.
                tool = new ToolDisplayGetter(dbConnection, Info.UserDefinedFieldCache).GetByPrimaryKey(toolId);
            }
            // Callbacks are added before the editor receives the tool, in the same order as
            // OnToolsViewCurrentChanged.
            ToolCallbacks.AddCallbacks(Info, tool);
            ToolChangeVM.SelectedToolChanged(tool);
        }
    }
}
