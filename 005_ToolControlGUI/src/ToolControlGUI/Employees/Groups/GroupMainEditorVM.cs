/*
 * Joins the group editor's parts: the ID card, info, locations, employees, subscriptions and
 * attachments views, each registered with the base class as a child editor. GetUpdate and
 * GetUpdateForDeleteOrRestore pack the info editor's group into a WcfGroupUpdate for a
 * GroupGuiUpdater. The location and employee lists from their editors are added too. Creating a
 * group needs a home location where the user holds ALocProfileModify. The current location is used
 * when it qualifies; otherwise a location picker is opened, and its answer is reported through the
 * callback.
 */
using System;
using Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupMainEditorVM : AbstractMainEditorVM
    {
        /***************************      Member Variables      *************************************/
        

        public GroupInfoEditorVM InfoEditor { get; }
        public GroupIdCardVM IdCard { get; }
        public GroupEmployeesVM EmployeesEditor { get; }
        public GroupLocationsVM LocationsEditor { get; }
        public GroupSubscriptionsVM SubscriptionsEditor { get; }
        public AttachmentsVM AttachmentsVM { get; }
        /***************************       Constructor        *************************************/
        public GroupMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            // ID CARD
            IdCard = new GroupIdCardVM(info);
            // Each sub-editor is created and registered right away, so the base class can reach
            // them once the constructor ends.
            AddChildEditor(IdCard);
            // INFO
            InfoEditor = new GroupInfoEditorVM(info);
            AddChildEditor(InfoEditor);
            //LOCATIONS
            LocationsEditor = new GroupLocationsVM(info);
            AddChildEditor(LocationsEditor);
            //EMPLOPYEES
            EmployeesEditor = new GroupEmployeesVM(info);
            AddChildEditor(EmployeesEditor);
            // SUBSCRIPTIONS
            SubscriptionsEditor = new GroupSubscriptionsVM(info);
            AddChildEditor(SubscriptionsEditor);
            //ATTACHMENTS
            AttachmentsVM = new AttachmentsVM(info, WcfAttachmentInfoTransferRequest.ObjectTypes.Group, false);
            AddChildEditor(AttachmentsVM);
        }
        /***************************        Functions         *************************************/
        public override void GetUpdate(Action<GuiShared.GuiUpdaters.IGuiUpdaterManager> callback)
        {
            // Only the info, locations and employees editors add to this update. The two lists are
            // null when their editors report no change.
            var update = new WcfGroupUpdate
            {
                Group = InfoEditor.Group,
                LocationProfiles = LocationsEditor?.GetUpdateData(),
                Employees = EmployeesEditor?.GetUpdateData(),
            };
            callback(new GuiShared.GuiUpdaters.GroupGuiUpdater(update));
        }

        public override GuiShared.GuiUpdaters.IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            var update = new WcfGroupUpdate
            {
                Group = InfoEditor.Group,
                LocationProfiles = null,
                Employees = null,
            };
            // Sets the flag on the info editor's own group object: restore=true clears
            // Deactivated, and false sets it.
            update.Group.Deactivated = !restore;
            return new GuiShared.GuiUpdaters.GroupGuiUpdater(update);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            if (!(newSelection is WcfGroup group))
            {
                // Anything that is not a group gives -1.
                return -1;
            }

            return group.HomeLocationId;
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            using (var con = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                con.Open();

                var db = new LocationTreeDb(con);
                var locationGetter = new WcfLocationGetter(con);
                var location = locationGetter.GetByPrimaryKey(Info.CurrentLocation.Id);
                // A direct create needs both the permission at the current location and a location
                // type that can be a home location.
                if (db.PermissionCheck(Info.CurrentEmployee.Id, Info.CurrentLocation.Id, Permissions.ALocProfileModify) &&
                    location.LocationType.IsValidGeneralHomeLocation())
                {
                    //They can create this one at this location
                    CreateNewItem(Info.CurrentLocation.Id);
                    // The result is reported at once here; the picker path reports it later, from
                    // OnHomeLocationPicked.
                    OnCreateNewResult(true);
                    return;
                }
                // Ask them to choose a location
                var locationPicker = new LocationTreePickerOverlayVM(Info, Permissions.ALocProfileModify, GUIStrings.SelectHomeLocation, null,
                        x=>OnHomeLocationPicked(x,OnCreateNewResult));
                locationPicker.Launch();
            }
        }

        public override bool CanAddRemoveSelectedItem()
        {
            // A null permission array means no right to add or remove.
            return mPermissions?[(int)Permissions.ALocProfileModify] ?? false;
        }

        private void OnHomeLocationPicked(LocationTreeDisplay selection, Action<bool> OnCreateNewResult)
        {
            if (selection != null)
            {
                // Creates the item at the location picked in the overlay.
                CreateNewItem(selection.Id);
                OnCreateNewResult(true);
            }
            else
            {
                // Cancelling the picker clears IsChanged and reports false, so no new item is
                // created.
                IsChanged = false;
                OnCreateNewResult(false);
            }
        }
    }
}
