/*
 * Edits a group's general fields and its home location. ChangeSelection and CreateNew first set
 * the CanEditInfo and CanChangeHomeLocation flags from the permission array. They then put a
 * loaded or blank WcfGroup into Group and look up its location for display. The Group setter moves
 * a change handler onto the new object, so the first edit to it raises Changed once.
 * ChangeHomeLocationCommand opens a location picker, and the chosen location is written back into
 * Group.HomeLocationId.
 */
using System;
using System.Windows.Input;
using Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupInfoEditorVM : NotifyPropertyChangedBase , IObjectEditorSubUI , IDisposable
    {
        /***************************      Member Variables      *************************************/
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Per-group "already reported" flag. The Group setter resets it, and the handler it
        /// attaches sets it.
        /// </summary>
        private bool mIsChanged;
        private bool mIsNew;

        /// <summary>
        /// The same object that GroupMainEditorVM sends in its updates, so edits made to it here
        /// are what get saved.
        /// </summary>
        private WcfGroup mGroup;
        private LocationTreeDisplay mHomeLocation;

        private bool mCanEditInfo;
        private bool mCanChangeHomeLocation;

        /***************************       Properties           *************************************/
        public event Action Changed;

        public event Action ConflictingUpdate;


        public bool IsNew
        {
            get => mIsNew;
            set
            {
                if (mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged(nameof(IsNew));
                }
            }
        }

        public WcfGroup Group
        {
            get => mGroup;
            private set
            {
                // The handler is detached from the outgoing group, so edits to a group that is no
                // longer shown can't raise Changed.
                if (mGroup != null)
                {
                    RemovePropertyChangeHandler(mGroup);
                }
                mGroup = value;
                // Reset before the new handler is attached, so the first edit to the new group is
                // reported again.
                mIsChanged = false;
                if (mGroup != null)
                {
                    AddPropertyChangeHandler(mGroup, () =>
                        {
                            if (mIsChanged == false)
                            {
                                mIsChanged = true;
                                Changed?.Invoke();
                            }
                        });
                }
                OnPropertyChanged(nameof(Group));
            }
        }

        public LocationTreeDisplay HomeLocation
        {
            get => mHomeLocation;
            set
            {
                mHomeLocation = value;
                OnPropertyChanged(nameof(HomeLocation));
            }
        }



        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged(nameof(CanEditInfo));
                }
            }
        }

        public bool CanChangeHomeLocation
        {
            get => mCanChangeHomeLocation;
            set
            {
                if (mCanChangeHomeLocation != value)
                {
                    mCanChangeHomeLocation = value;
                    OnPropertyChanged(nameof(CanChangeHomeLocation));
                }
            }
        }


        public ICommand ChangeHomeLocationCommand { get; }

        /***************************       Constructor        *************************************/
        public GroupInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            // Execution is gated by CanExecuteDelegate, which mirrors CanChangeHomeLocation.
            ChangeHomeLocationCommand = new AdvancedCommand(
               info.ErrorHandlerFactory,
               ConditionLocations.Server | ConditionLocations.WinTouch | ConditionLocations.AdminHomeLocation,
               GuiShared.HandlerType.UnHandled,
               true)
            {
                CanExecuteDelegate = x => ChangeHomeLocationCanExecute(),
                ExecuteDelegate = x => ChangeHomeLocationExecute()
            };
        }

        public void Dispose()
        {
            // Going through the setter detaches the change handler from the current group.
            Group = null;
        }

        /***************************        Functions         *************************************/


        private void SetupPropertiesForNewSelection(bool[] permissions)
        {
            // The array is indexed by Permissions values. A null array, or a false entry, turns
            // the capability off.
            CanEditInfo = (permissions?[(int)Permissions.AModify] == true);
            CanChangeHomeLocation = (permissions?[(int)Permissions.ALocProfileModify] == true);
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            SetupPropertiesForNewSelection(permissions);
            // Cleared before loading, so the editor never shows an existing group as new.
            IsNew = false;
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                var group = new WcfGroupGetter(con).GetByPrimaryKey(id);
                Group = group;
                // Cleared first, so a group whose home location can't be found shows none instead
                // of the previous group's location.
                HomeLocation = null;
                if (group != null)
                {
                    var location = new WcfLocationGetter(con).GetByPrimaryKey(group.HomeLocationId);
                    if (location != null)
                    {
                        HomeLocation = new LocationTreeDisplay(location);
                    }
                }
            }
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            SetupPropertiesForNewSelection(permissions);
            // Id -1 marks the group as not yet stored; the home location comes from the caller.
            var group = new WcfGroup
            {
                Id = -1,
                HomeLocationId = homeLocationId,
                Name = string.Empty,
            };
            Group = group;

            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                var location = new WcfLocationGetter(con).GetByPrimaryKey(group.HomeLocationId);
                if (location != null)
                {
                    HomeLocation = new LocationTreeDisplay(location);
                }
            }
            // Set last, after the group and its location are in place.
            IsNew = true;
        }

        private bool ChangeHomeLocationCanExecute()
        {
            return CanChangeHomeLocation;
        }

        private void ChangeHomeLocationExecute()
        {
            // The picker opens on the group's current home location and offers locations under the
            // ALocProfileModify permission.
            LocationTreePickerOverlayVM vm = new LocationTreePickerOverlayVM(mInfo, Permissions.ALocProfileModify,
                GUIStrings.SelectHomeLocation, Group.HomeLocationId, OnHomeLocationPicked);
            vm.Launch();
        }

        private void OnHomeLocationPicked(LocationTreeDisplay selection)
        {
            // A null selection leaves both the display and the group untouched.
            if (selection != null)
            {
                HomeLocation = selection;
                // The id is written into the group itself, since that object is what the save
                // sends.
                Group.HomeLocationId = selection.Id;
            }
        }
    }
}
