/*
 * Base for the editor view models of manager screens. It passes selection changes and new items to
 * the child editors registered with AddChildEditor, together with the employee's permissions for
 * the relevant location. A changed flag is raised by any child and cleared on selection or on
 * clearing changes. A conflicting update from any child comes out through one event. Subclasses
 * build the updates and say which location a selection belongs to. Dispose detaches from the
 * children and disposes those that are disposable.
 */
using System;
using System.Collections.Generic;
using Common;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    //  The right side of a manager screen: the parts that show and edit the selected object, and its update
    public abstract class AbstractMainEditorVM : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Kept in registration order; every child receives each selection change and new item.
        /// </summary>
        private readonly List<IObjectEditorSubUI> mChildEditors = new List<IObjectEditorSubUI>();
        protected bool[] mPermissions;
        /// <summary>
        /// -1 when nothing is selected and while a new item is being made.
        /// </summary>
        protected int mSelectedId = -1;
        private bool mIsChanged;
        private bool mIsNew;

        public event Action ConflictingUpdate;

        protected AbstractMainEditorVM(IDisplayManagerInfo info, ConditionLocations conditionLocation = 0, bool allowEdits = true)
        {
            Info = info;
            ConditionLocation = conditionLocation;
            AllowEdits = allowEdits;
        }

        public IDisplayManagerInfo Info { get; }
        public ConditionLocations ConditionLocation { get; }
        public bool AllowEdits { get; }

        public bool IsChanged
        {
            get => mIsChanged;
            set
            {
                // Raises PropertyChanged only on a real change, unlike IsNew, which raises on
                // every set.
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                }
            }
        }

        public bool IsNew
        {
            get => mIsNew;
            private set
            {
                mIsNew = value;
                OnPropertyChanged(nameof(IsNew));
            }
        }

        public abstract void GetUpdate(Action<IGuiUpdaterManager> callback);
        public abstract IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore);
        public abstract void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId);
        protected abstract int GetLocationIdForNewSelection(IScreenObject newSelection);

        public virtual bool CanAddRemoveSelectedItem()
        {
            return false;
        }

        protected void AddChildEditor(IObjectEditorSubUI editor)
        {
            mChildEditors.Add(editor);
            editor.Changed += OnChildChanged;
            editor.ConflictingUpdate += OnChildConflictingUpdate;
        }

        public void ChangeSelection(IScreenObject newSelection)
        {
            // The id and permissions are set before the loop, because each child is handed them.
            IsNew = false;
            mSelectedId = newSelection?.Id ?? -1;
            // With no selection, the location is -1, so the permissions are null.
            mPermissions = GetPermissions(newSelection == null ? -1 : GetLocationIdForNewSelection(newSelection));
            foreach (var editor in mChildEditors)
            {
                editor.ChangeSelection(mSelectedId, mPermissions);
            }
            // Set last, so that any Changed a child raises while loading the selection is
            // overwritten.
            IsChanged = false;
        }

        protected void CreateNewItem(int homeLocationId, int? previouslySelectedItemId = null)
        {
            Log.Write($"Creating new item at location {homeLocationId}");
            IsNew = true;
            mSelectedId = -1;
            mPermissions = GetPermissions(homeLocationId);
            foreach (var editor in mChildEditors)
            {
                CreateNew(editor, homeLocationId);
            }
            // A new item counts as changed at once, which enables save and cancel on the screen.
            IsChanged = true;
        }

        protected virtual void CreateNew(IObjectEditorSubUI editor, int homeLocationId)
        {
            editor.CreateNew(homeLocationId, mPermissions);
        }

        /// <summary>
        /// Reloads the current selection into every child, discarding their edits.
        /// </summary>
        public virtual void ClearChanges()
        {
            foreach (var editor in mChildEditors)
            {
                editor.ChangeSelection(mSelectedId, mPermissions);
            }
            IsChanged = false;
        }

        private bool[] GetPermissions(int locationId)
        {
            // No location or no signed-in employee gives null permissions, which the children
            // receive as they are.
            if (locationId < 0 || Info.CurrentEmployee == null)
            {
                return null;
            }
            // Opens its own connection for this read and closes it afterwards.
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                return new ProfileDb(dbConnection).GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, locationId);
            }
        }

        private void OnChildChanged()
        {
            IsChanged = true;
        }

        private void OnChildConflictingUpdate()
        {
            ConflictingUpdate?.Invoke();
        }

        public virtual void Dispose()
        {
            foreach (var editor in mChildEditors)
            {
                editor.Changed -= OnChildChanged;
                editor.ConflictingUpdate -= OnChildConflictingUpdate;
                (editor as IDisposable)?.Dispose();
            }
        }
    }
}
