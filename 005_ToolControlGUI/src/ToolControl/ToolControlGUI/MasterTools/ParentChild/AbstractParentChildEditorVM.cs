/*
 * Abstract view model that lists the child master tools linked to one parent master tool, with
 * derived classes supplying the database reads that decide visibility and rows. A host calls
 * ChangeSelection or CreateNew, which apply the caller's permissions and then reload mItems, shown
 * through a sorted and filtered collection view. Add opens a master tool picker and then the
 * quantity and location overlay, while edit opens the overlay directly. Both paths end in
 * OnKitTemplateToolEdited, which resolves duplicates and hands the row to CommitTemplateToolEdits.
 * Remove asks for confirmation and drops the view's current item, and IsChanged tracks unsaved
 * edits, raising Changed when it becomes true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlReports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControl.Database.Getters;
using ToolControl.Database.Validators;
using ToolControl.Database;
using ToolPermission = ToolControlSystem.Enums.Permissions;

namespace ToolControlGUI.MasterTools.ParentChild
{
    /// <summary>
    /// The view model that drives both the Production Kit and Kit Template views of master tool parent child relationships
    /// </summary>
    public abstract class AbstractParentChildEditorVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        #region Members

        /// <summary>
        /// Id of the master tool whose children are shown; RefreshDisplay sets it, and it becomes
        /// the parent id of new rows and of issue-behaviour validation errors. It may hold
        /// ScreenState.NEW_ID.
        /// </summary>
        protected int mSelectedId;
        /// <summary>
        /// Set only by ApplyPermissions from the EditKits permission, and the default answer of
        /// CanModifyKit for all three commands.
        /// </summary>
        private bool mCanEditInfo;
        private MasterKitToolDisplay mSelectedItem;
        private bool mShow;
        /// <summary>
        /// These backing fields are protected so derived classes can load them directly, which
        /// skips the property setters and so leaves IsChanged untouched.
        /// </summary>
        protected bool mRecordChildEvents;
        protected bool mStatusOnTemplateMismatch;
        private bool mIsChanged;
        /// <summary>
        /// Created on the UI thread in the constructor and wrapped by KitToolView; every add,
        /// replace and remove of a row goes through this collection.
        /// </summary>
        protected ObservableCollectionRange<MasterKitToolDisplay> mItems;

        #endregion

        #region Properties

        public ICommand AddKitToolCommand { get; }
        public ICommand EditKitToolCommand { get; }
        public ICommand RemoveKitToolCommand { get; }

        public MasterKitToolDisplay SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                if (mSelectedItem != value)
                {
                    mSelectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        public bool Show
        {
            get { return mShow; }
            private set
            {
                if (mShow != value)
                {
                    mShow = value;
                    OnPropertyChanged(nameof(Show));
                }
            }
        }

        /// <summary>
        /// Client feature that determines whether a given issuance will be recorded in the events table
        /// </summary>
        public bool RecordChildEvents
        {
            get => mRecordChildEvents;
            set
            {
                if (mRecordChildEvents != value)
                {
                    mRecordChildEvents = value;
                    OnPropertyChanged(nameof(RecordChildEvents));
                    IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Client feature that determines whether a given issue of a child with a master tool not in the template will be
        /// flagged as a status event
        /// </summary>
        public bool StatusOnTemplateMismatch
        {
            get => mStatusOnTemplateMismatch;
            set
            {
                if (mStatusOnTemplateMismatch != value)
                {
                    mStatusOnTemplateMismatch = value;
                    OnPropertyChanged(nameof(StatusOnTemplateMismatch));
                    IsChanged = true;
                }
            }
        }

        public bool IsParent { get; }

        /// <summary>
        /// Changed fires only when the flag goes from false to true, so setting true again while
        /// already true raises nothing.
        /// </summary>
        public bool IsChanged
        {
            get => mIsChanged;
            protected set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                    if (mIsChanged) { Changed?.Invoke(); }
                }
            }
        }

        public ICollectionView KitToolView { get; private set; }

        #endregion

        public event Action Changed;
        public event Action ConflictingUpdate;

        #region Construction and destruction

        protected AbstractParentChildEditorVM(IDisplayManagerInfo info, bool isParent = false) : base(info)
        {
            IsParent = isParent;
            IsChanged = false;

            // The list and its default view are built on the UI thread, where the WPF view must
            // live; rows sort by part number, then by location display name, so one tool placed in
            // two slots shows as adjacent rows.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mItems = new ObservableCollectionRange<MasterKitToolDisplay>();
                KitToolView = CollectionViewSource.GetDefaultView(mItems);
                KitToolView.SortDescriptions.Add(new SortDescription($"{nameof(MasterKitToolDisplay.MasterTool)}.{nameof(WcfMasterTool.PartNumber)}", ListSortDirection.Ascending));
                KitToolView.SortDescriptions.Add(new SortDescription($"{nameof(MasterKitToolDisplay.LocationGeneric)}.{nameof(WcfLocationGeneric.DisplayName)}", ListSortDirection.Ascending));
                KitToolView.Filter = FilterPredicate;
            });
            // Handled on a background thread; Dispose removes this subscription, so the view model
            // must be disposed to detach it.
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdate, ThreadOption.BackgroundThread, true);

            // All three commands share CanModifyKit, which by default is the EditKits permission
            // from the last ChangeSelection or CreateNew.
            AddKitToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractParentChildEditorVM_AddKitToolCommand)
            {
                CanExecuteDelegate = x => CanModifyKit(),
                ExecuteDelegate = x => { AddKitToolCommandExecute(); }
            };
            EditKitToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractParentChildEditorVM_EditKitToolCommand)
            {
                CanExecuteDelegate = x => CanModifyKit(),
                ExecuteDelegate = x => { EditKitToolCommandExecute((MasterKitToolDisplay)x); }
            };
            RemoveKitToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractParentChildEditorVM_RemoveKitToolCommand)
            {
                CanExecuteDelegate = x => CanModifyKit(),
                ExecuteDelegate = x => { RemoveKitToolCommandExecute(); }
            };
        }

        #endregion

        /// <summary>
        /// Called only from RefreshDisplay, with an already open connection, and never for NEW_ID.
        /// </summary>
        protected abstract bool GetShow(DbConnection dbConnection, int id);
        protected abstract IEnumerable<MasterKitToolDisplay> GetMasterKitToolDisplay(DbConnection dbConnection, int id);
        protected virtual bool CanModifyKit() => mCanEditInfo;
        #region Private methods

        private void AddKitToolCommandExecute()
        {
            // Opens the master tool manager as a picker; the chosen object comes back through
            // OnMasterToolPicked.
            new ScreenManagerOverlayVM(GUIStrings.NewItemTypeSelectPrompt, new MasterToolsManager(mInfo, true),
                initialSelectedId: null, OnMasterToolPicked, mInfo).Launch();
        }

        private void OnMasterToolPicked(IScreenObject selectedObject)
        {
            // A selection that is not a WcfMasterTool is ignored, and a tool whose IssueBehavior
            // may not be a child raises a validation error naming the parent id, the child id and
            // that behaviour.
            if (!(selectedObject is WcfMasterTool wcfMasterTool)){ return; }
            if (!IssueBehaviorHelper.ValidToolChild(wcfMasterTool.IssueBehavior))
            {
                throw new ToolControlValidationException(ConditionLocations.AbstractParentChildEditorVM_OnMasterToolPicked,
                    new List<ValidationError> { WcfToolsParentChildValidator.CreateIssueBehaviorValidationError(mSelectedId, wcfMasterTool.Id, wcfMasterTool.IssueBehavior)});
            }
            // The new row starts with quantity 1.0, no location and mSelectedId as parent, and it
            // joins mItems only if the overlay confirms and a commit adds it.
            var masterKitToolDisplay = 
                new MasterKitToolDisplay(mSelectedId, wcfMasterTool.Id, wcfMasterTool, null, mInfo.DbConnectionString);
            new KitTemplateToolOverlayVM(mInfo, masterKitToolDisplay, OnKitTemplateToolEdited).Launch();
        }

        private void OnKitTemplateToolEdited(MasterKitToolDisplay kitTemplateToolDisplay)
        {
            if (kitTemplateToolDisplay == null) { return; }
            // The current instance is skipped, so an existing row being edited never clashes with
            // itself; a clash is any other row whose KitTool fails IsUnique against the edited
            // one.
            var notUniqueItem = mItems.FirstOrDefault(i => i != kitTemplateToolDisplay && !i.KitTool.IsUnique(kitTemplateToolDisplay.KitTool));
            if (notUniqueItem != null)
            {
                // Replace removes the clashing row before committing the edited one; Cancel
                // removes and commits nothing.
                new DialogOverlayVM($"{GUIStrings.KitTemplateTool}: {GUIStrings.AlreadyExists}", mInfo, ans =>
                {
                    if (ans)
                    {
                        mItems.Remove(notUniqueItem);
                        CommitTemplateToolEdits(kitTemplateToolDisplay);
                    }
                }, GUIStrings.Replace, GUIStrings.Cancel).Launch();
            }
            else
            {
                CommitTemplateToolEdits(kitTemplateToolDisplay);
            }
        }

        /// <summary>
        /// The base version does nothing, so derived classes decide how a confirmed row enters
        /// mItems and whether it sets IsChanged.
        /// </summary>
        protected virtual void CommitTemplateToolEdits(MasterKitToolDisplay kitTemplateToolDisplay)
        {
        }

        private void EditKitToolCommandExecute(MasterKitToolDisplay kitTemplateToolDisplay)
        {
            // The overlay writes the new KitTool and LocationGeneric into this same object before
            // calling back, so an existing row already shows the edit when OnKitTemplateToolEdited
            // runs.
            new KitTemplateToolOverlayVM(mInfo, kitTemplateToolDisplay, OnKitTemplateToolEdited).Launch();
        }

        private void RemoveKitToolCommandExecute()
        {
            new DialogOverlayVM(GUIStrings.AreYouSureRemoveSelectedItem, mInfo, x => DeleteIfTrue(x)).Launch();
        }

        private void DeleteIfTrue(bool answer)
        {
            Log.Write($"Input: answer {answer}");
            if (answer)
            {
                // Removes the view's current item, not SelectedItem.
                var item = (MasterKitToolDisplay)KitToolView.CurrentItem;
                mItems.Remove(item);
                IsChanged = true;
            }
        }

        private void OnMasterToolUpdate((List<int> added, List<int> removed) update)
        {
        }

        private void ApplyPermissions(bool[] permissions)
        {
            // A null array gives no edit rights; otherwise the array is indexed by the EditKits
            // enum value, so it must be at least that long.
            mCanEditInfo = (permissions != null && permissions[(int)ToolPermission.EditKits]);
        }

        private void RefreshDisplay(int masterToolId)
        {
            mSelectedId = masterToolId;
            // A new record has no saved children: the panel is hidden and the list is emptied
            // without touching the database.
            if (mSelectedId == ScreenState.NEW_ID)
            {
                Show = false;
                UpdateItemsList(new List<MasterKitToolDisplay>());
                return;
            }

            // Show and the rows are read before RefreshDisplaySpecialHandling, which runs last on
            // the same open connection.
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                Show = GetShow(dbConnection, mSelectedId);
                UpdateItemsList(GetMasterKitToolDisplay(dbConnection, mSelectedId).ToList());
                RefreshDisplaySpecialHandling(dbConnection);
            }
        }

        protected virtual void RefreshDisplaySpecialHandling(DbConnection dbConnection)
        {

        }

        private void UpdateItemsList(List<MasterKitToolDisplay> items)
        {
            // Replaces the whole contents in one call, then raises a change notification for
            // KitToolView.
            mItems.ClearAndAddRange(items);
            OnPropertyChanged(nameof(KitToolView));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Permissions are applied before the reload, and IsChanged is cleared last so anything set
        /// during loading is not counted as an unsaved edit.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            ApplyPermissions(permissions);
            RefreshDisplay(id);
            IsChanged = false;
        }

        /// <summary>
        /// A new record starts hidden with an empty list and is marked changed at once, so Changed
        /// fires.
        /// </summary>
        public void CreateNew(int locationId, bool[] permissions)
        {
            ApplyPermissions(permissions);
            RefreshDisplay(ScreenState.NEW_ID);
            IsChanged = true;
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdate);
            base.Dispose();
        }

        /// <summary>
        /// Refreshes on the UI thread because the view belongs to it.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            ThreadHelper.RefreshOnUIThread(KitToolView);
        }

        #endregion
    }
}
