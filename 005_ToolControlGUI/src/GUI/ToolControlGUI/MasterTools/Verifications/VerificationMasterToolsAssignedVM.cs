/*
 * Manages which master tools a verification applies to on issue and on return. Each loaded
 * WcfMasterTool carries IssueVerify and ReturnVerify ids. The toggle commands edit these in
 * memory, set IsChanged and raise Changed. The main editor later reads the ids that point at the
 * selected verification through GetMasterToolsForIssue and GetMasterToolsForReturn. Loading runs
 * on the calling thread while the collection view is built on the UI thread. A master tool update
 * event reloads the list unless edits are pending, in which case ConflictingUpdate is raised
 * instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common.EventAggregator.Events;
using Database;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlOperations;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Enums;
using GuiShared.Events;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationMasterToolsAssignedVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        #region Fields

        /// <summary>
        /// Id of the verification being edited; it is -1 while a new one is created, and that is
        /// the value written into toggled tools.
        /// </summary>
        private int mSelectedId;
        /// <summary>
        /// Kept so the source list can be read back when changes are collected; it is replaced on
        /// every reload.
        /// </summary>
        private CollectionViewSource mToolCollection;
        /// <summary>
        /// Gates both toggle commands.
        /// </summary>
        private bool mCanEditInfo;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Set true by the first toggle and reset by each reload. While it is true, the
        /// GetMasterTools methods return ids and incoming updates are reported as conflicts.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// A new view is created on each reload, so the property change is raised explicitly.
        /// </summary>
        public ICollectionView ToolCollectionView { get; private set; }

        public ICommand FilterApplyCommand { get; }

        public ICommand FilterRemoveCommand { get; }

        public ICommand ToggleIssuedSelectionCommand { get; }

        public ICommand ToggleReturnSelectionCommand { get; }

        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        public int SelectedId
        {
            get => mSelectedId;
            set
            {
                mSelectedId = value;
                OnPropertyChanged(nameof(SelectedId));
            }
        }

        #endregion Properties
        #region Event Handlers

        /// <summary>
        /// Raised once, when the first toggle after a load marks the list as changed.
        /// </summary>
        public event Action Changed;

        /// <summary>
        /// Raised when master tools change elsewhere while local toggles are pending.
        /// </summary>
        public event Action ConflictingUpdate;

        #endregion Event Handlers

        #region Constructor

        public VerificationMasterToolsAssignedVM(IDisplayManagerInfo info) : base(info)
        {
            // Both toggle commands share the CanEditInfo gate and receive the command parameter,
            // which is expected to be a WcfMasterTool.
            ToggleIssuedSelectionCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.VerificationMasterToolsAssignedToggleIssueSelection, HandlerType.Gui)
            {
                CanExecuteDelegate = x => ToggleSelectionCanExecute(),
                ExecuteDelegate = x => ToggleIssuedSelectionExecute(x)
            };
            ToggleReturnSelectionCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.VerificationMasterToolsAssignedToggleReturnSelection, HandlerType.Gui)
            {
                CanExecuteDelegate = x => ToggleSelectionCanExecute(),
                ExecuteDelegate = x => ToggleReturnSelectionExecute(x)
            };
            FilterApplyCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.VerificationMasterToolsAssignedFilterApply, HandlerType.Gui)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => OnFilterRefresh()
            };
            // Clears the column filters through the base class.
            FilterRemoveCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.VerificationMasterToolsAssignedFilterRemove, HandlerType.Gui)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ClearDataGridColumnFilters()
            };
            // Handlers run on the UI thread; Dispose removes this subscription.
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdated, ThreadOption.UIThread, true);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdated);
            base.Dispose();
        }

        #endregion Constructor
        #region Public Methods

        public int[] GetMasterToolsForIssue()
        {
            if (!IsChanged) return null;
            // Returns null when no assignment was toggled. The source list is read on the UI
            // thread because it belongs to the CollectionViewSource, then filtered here. For
            // example, with selected id 7, every tool whose IssueVerify is 7 is returned,
            // including tools already stored that way.
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mToolCollection.Source as List<WcfMasterTool>).Where(mt => mt.IssueVerify == mSelectedId).Select(mt => mt.Id).ToArray();
        }

        public int[] GetMasterToolsForReturn()
        {
            if (!IsChanged) return null;
            // Works like the issue list, but over ReturnVerify.
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mToolCollection.Source as List<WcfMasterTool>).Where(mt => mt.ReturnVerify == mSelectedId).Select(mt => mt.Id).ToArray();
        }

        #endregion Public Methods
        #region Private Methods

        private void OnMasterToolUpdated((List<int> createdIds, List<int> editedIds) update)
        {
            // Reloading now would discard the user's toggles, so the conflict is reported instead.
            if (IsChanged)
            {
                ConflictingUpdate?.Invoke();
            }
            else
            {
                // Reloads while keeping the same selected id.
                RefreshDisplay(mSelectedId);
            }
        }

        #region Data Update

        private void RefreshDisplay(int id)
        {
            SelectedId = id;
            // Clearing IsChanged here means any toggles on the old list are dropped along with it.
            IsChanged = false;
            UpdateCollectionView();
        }

        #region Load
        private void UpdateCollectionView()
        {
            List<WcfMasterTool> items;
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) 
            {
                conn.Open();
                // Reads all master tools on the calling thread before any UI work.
                items = new WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache).GetAll();
            }
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // The value is null only when no view exists yet, that is, on the first load.
                // Later reloads carry the previous view's first sort over.
                var currentSort = ToolCollectionView?.SortDescriptions.FirstOrDefault();
                mToolCollection = new CollectionViewSource
                {
                    Source = items
                };
                ToolCollectionView = mToolCollection.View;
                // The inherited filter predicate is attached to each fresh view.
                ToolCollectionView.Filter = FilterPredicate;
                OnPropertyChanged(nameof(ToolCollectionView));
                if (currentSort != null) ToolCollectionView.SortDescriptions.Add(currentSort.Value);
                else ToolCollectionView.SortDescriptions.Add(new SortDescription(nameof(WcfMasterTool.PartNumber), ListSortDirection.Ascending));
            });
        }
        #endregion Load
        #endregion Data Update
        #region IAbstractFilteredDataGridColumns

        protected override void OnFilterRefresh()
        {
            // Nothing to refresh before the first load.
            if (ToolCollectionView is null) return;
            BaseThreadHelper.RefreshOnUIThread(ToolCollectionView, true);
        }
        #endregion IAbstractFilteredDataGridColumns

        #region IObjectEditorSubUI

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            // Loads the list with -1 as the selected id for the new verification, then applies
            // permissions.
            RefreshDisplay(-1);
            AssignPermissionsToProperties(permissions);
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
            // Permissions are reapplied after each selection change.
            AssignPermissionsToProperties(permissions);
        }

        private void AssignPermissionsToProperties(bool[] permissions)
        {
            // The array is indexed by the enum value; a null array leaves editing disabled.
            CanEditInfo = permissions != null && permissions[(int)Permissions.VerificationCanChangeMasterType];
        }

        #endregion IObjectEditorSubUI

        #region ToggleDeleteCommand

        private bool ToggleSelectionCanExecute()
        {
            return mCanEditInfo;
        }

        private void ToggleIssuedSelectionExecute(object masterTool)
        {
            // Parameters that are not a WcfMasterTool are ignored.
            if (masterTool is WcfMasterTool tool) 
            {
                // A tool with no issue verification is assigned to the selected one; a tool held
                // by another verification is left alone.
                if (tool.IssueVerify != null)
                {
                    // The database row decides the outcome. If the stored value is also this id,
                    // the mark is cleared; otherwise the stored value is restored, undoing the
                    // pending mark. For example, with selected id 7: stored 7 gives null, and
                    // stored null with pending 7 gives null. A missing row also gives null.
                    if (tool.IssueVerify == mSelectedId)  // run update from db to ensure all fresh
                    {
                        using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            conn.Open();
                            var dbTool = new WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(tool.Id);
                            if (dbTool?.IssueVerify == tool.IssueVerify) tool.IssueVerify = null;
                            else tool.IssueVerify = dbTool?.IssueVerify;
                        }
                    }
                    // else do nothing, already not selected for Issue.
                }
                else tool.IssueVerify = mSelectedId;
                // Changed fires only on the first toggle after a load.
                if (!IsChanged)
                {
                    IsChanged = true;
                    Changed?.Invoke();
                }
            }
        }

        private void ToggleReturnSelectionExecute(object masterTool)
        {
            if (masterTool is WcfMasterTool tool)
            {
                // Mirrors the issue toggle on ReturnVerify: unassigned tools get the selected id,
                // and tools held by another verification are left alone.
                if (tool.ReturnVerify != null)
                {
                    // If the stored value equals the pending one, the mark is cleared; otherwise
                    // the stored value is restored.
                    if (tool.ReturnVerify == mSelectedId)  // run update from db to ensure all fresh
                    {
                        using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            conn.Open();
                            var dbTool = new WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(tool.Id);
                            if (dbTool?.ReturnVerify == tool.ReturnVerify) tool.ReturnVerify = null;
                            else tool.ReturnVerify = dbTool?.ReturnVerify;
                        }
                    }
                    // else do nothing, already not selected for Return.
                }
                else tool.ReturnVerify = mSelectedId;
                // Only the first toggle after a load raises Changed.
                if (!IsChanged)
                {
                    IsChanged = true;
                    Changed?.Invoke();
                }
            }
        }

        #endregion ToggleDeleteCommand

        #endregion Private Methods
    }
}
