/*
 * Edits a location template's name and its list of child generics, for the admin screen. When an
 * item is selected, RefreshForNewItem loads its data from the database. Editing children goes
 * through TemplateChildrenSelectorOverlayVM, whose result replaces Children. GetUpdate and
 * GetUpdateForDeleteOrRestore turn the current state into WcfTemplateUpdate payloads for
 * TemplateGuiUpdater. Template data always uses the root location for permissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControl.Database;
using ToolControl.Database.Update;
using System.Data.Common;

namespace ToolControlGUI.Locations.Templates
{
    public class TemplateMainEditorVM : AbstractMainEditorVM
    {
        string mName;
        List<GenericForTemplateDisplay> mChildren;
        public TemplateMainEditorVM(IDisplayManagerInfo info) : base(info)
        {
            using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                // CanEditInfo is the current employee's Administrator permission at the root
                // location, read once at construction.
                CanEditInfo = new ProfileDb(dbConnection, false)
                    .GetEmployeeCombinedPermissions(info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID)[(int)Permissions.Administrator];
            }

            EditChildLocationsCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.TEMPLATE_MAIN_EDITOR_VM_EDIT_CHILD_LOCATIONS_COMMAND,
                GuiShared.HandlerType.SimpleHandler)
            {
                CanExecuteDelegate = (x) => { return CanEditInfo; },
                ExecuteDelegate = (x) => { EditChildLocationsCommandExecute(); }
            };
        }




        #region Public Variables
        public string Name
        {
            get => mName;
            set
            {
                // IsChanged is set only when the name really changes.
                if (mName != value)
                {
                    mName = value;
                    IsChanged = true;
                    OnPropertyChanged("Name");
                }
            }
        }

        public ICommand EditChildLocationsCommand { get; }

        public bool CanEditInfo { get; }

        public List<GenericForTemplateDisplay> Children
        {
            get => mChildren;
            set
            {
                mChildren = value;
                // Any replacement of the list marks the editor as changed, even if it has the same
                // contents.
                IsChanged = true;
                OnPropertyChanged("Children");
            }
        }

        #endregion End Public Variables

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            var wcfData = new WcfTemplateUpdate()
            {
                Id = mSelectedId,
                Delete = false,

                Name = Name,
                Generics = Children.Select((c) => { return c.ToWcf(); }).ToArray(),
            };

            callback(new TemplateGuiUpdater(wcfData));
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // Templates can only be deleted, not restored.
            if (restore) throw new NotSupportedException("Does not support restore");

            var wcfData = new WcfTemplateUpdate()
            {
                Id = mSelectedId,
                Delete = true,

                Name = Name,
            };

            return new TemplateGuiUpdater(wcfData);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            // Loads the new item's data as a side effect; templates are always placed at the root
            // location.
            RefreshForNewItem(newSelection.Id);

            return EventLog.ROOT_LOCATION_ID;
        }

        void RefreshForNewItem(int newId)
        {
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();

                var template = new LocationTemplateDb(dbConnection, false).GetById(newId);
                // Fields are set directly so that loading does not set IsChanged; change notices
                // are raised afterwards. The name falls back to empty when no template is found.
                mName = template?.DisplayName ?? string.Empty;

                // Passing ChildChangedCallback lets edits inside a child row mark the editor as
                // changed.
                mChildren = new LocationGenericDb(dbConnection, false).GetDisplayListForTemplateId(newId, ChildChangedCallback);
            }

            OnPropertyChanged("Name");
            OnPropertyChanged("Children");
        }


        #region Commands
        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            // -1 clears the name and loads the child list for a template that does not yet exist.
            RefreshForNewItem(-1);

            CreateNewItem(EventLog.ROOT_LOCATION_ID, null);
            OnCreateNewResult(true);
        }

        public override bool CanAddRemoveSelectedItem()
        {
            // False until permissions have been loaded.
            return mPermissions == null ? false : mPermissions[(int)Permissions.Administrator];
        }

        void ChildChangedCallback()
        {
            if(IsChanged == false)
            {
                IsChanged = true;
            }
        }

        void EditChildLocationsCommandExecute()
        {
            new TemplateChildrenSelectorOverlayVM(mSelectedId, Name, Info, EditChildLocationsCallback).Launch();
        }

        /// <summary>
        /// Null means the overlay was cancelled, so the current children are kept.
        /// </summary>
        void EditChildLocationsCallback(IList<GenericForTemplateDisplay> newChildren)
        {
            if(newChildren != null)
            {
                Children = newChildren.ToList();
            }
        }

        public override void ClearChanges()
        {
            // Reloads stored values before the base class resets its change state.
            RefreshForNewItem(mSelectedId);
            base.ClearChanges();
        }
        #endregion
    }
}
