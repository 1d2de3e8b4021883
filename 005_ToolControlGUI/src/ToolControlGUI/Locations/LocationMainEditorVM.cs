/*
 * Gathers the child editors of one location in fixed order and routes selection, creation, saving
 * and delete or restore through them. Saving builds one location update from the info, employee,
 * group and favorite editors. A new location's parent is checked against the database first, and
 * the home location picker opens only when that check fails. The audit types manager is owned here
 * but is not a child editor, so Dispose releases it apart from the base.
 */
using System;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations.AuditTypes;
using ToolControlGUI.Locations.Favorites;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
    //  The editor of the selected location: its card, its information, who holds profiles there, its notifications,
    //  attachments and favorites, and the audit types
    public class LocationMainEditorVM : AbstractMainEditorVM
    {
        public LocationIdCardVM IdCard { get; }
        public LocationInfoEditorVM InfoEditor { get; }
        public LocationEmployeesVM EmployeesEditor { get; }
        public LocationGroupsVM GroupsEditor { get; }
        public LocationsNotificationsVM NotificationsEditor { get; }
        public LocationAttachmentsVM AttachmentsVM { get; }
        public FavoritesEditorVM FavoritesEditor { get; }
        public AuditTypesManager AuditTypesManager { get; }

        public LocationMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            IdCard = new LocationIdCardVM(info);
            AddChildEditor(IdCard);
            InfoEditor = new LocationInfoEditorVM(info);
            AddChildEditor(InfoEditor);
            EmployeesEditor = new LocationEmployeesVM(info);
            AddChildEditor(EmployeesEditor);
            GroupsEditor = new LocationGroupsVM(info);
            AddChildEditor(GroupsEditor);
            NotificationsEditor = new LocationsNotificationsVM(info);
            AddChildEditor(NotificationsEditor);
            AttachmentsVM = new LocationAttachmentsVM(info);
            AddChildEditor(AttachmentsVM);
            FavoritesEditor = new FavoritesEditorVM(info);
            AddChildEditor(FavoritesEditor);
            // The audit types manager is not passed to AddChildEditor, so the base never drives
            // it; Dispose releases it explicitly.
            AuditTypesManager = new AuditTypesManager(info);
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // The update takes the location from the info editor and a null parent when there is
            // no home location. It also takes the employee and group profiles and the favorite
            // ids; the notifications and attachments editors add nothing here.
            var update = new WcfLocationUpdate
            {
                Location = InfoEditor.Location,
                ParentId = InfoEditor.HomeLocation?.Id,
                EmployeeProfiles = EmployeesEditor.GetUpdateData(),
                GroupProfiles = GroupsEditor.GetUpdateData(),
                LocationFavoriteIds = FavoritesEditor.GetUpdate(),
            };
            callback(new LocationGuiUpdater(update, false, Info.UserDefinedFieldCache));
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // Delete sets Deactivated to true and restore sets it to false. The update then
            // carries only the location, with no parent, profiles or favorites.
            var location = InfoEditor.Location;
            location.Deactivated = !restore;
            return new LocationGuiUpdater(new WcfLocationUpdate { Location = location }, false, Info.UserDefinedFieldCache);
        }

        public override bool CanAddRemoveSelectedItem()
        {
            var location = InfoEditor.Location;
            // False when no location is loaded, when the location is protected, or when no
            // permissions array is set. Otherwise the flag read is the one at the index of the
            // edit-info permission for this location's type.
            return location != null && !location.IsProtectedLocation() && (mPermissions?[(int)location.LocationType.GetCanEditInfoPermission()] ?? false);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            // `as` turns a selection that is not a LocationTreeDisplay into null for the
            // attachments editor. A location is its own location, so its id is returned unchanged.
            AttachmentsVM.SelectedObjectChanged(newSelection as LocationTreeDisplay);
            return newSelection.Id;
        }

        //  A new location goes under the selected one, or under the employee's location; elsewhere when the employee may not add there
        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            // With no earlier selection, the new location goes under the employee's current
            // location.
            int parentId = previouslySelectedItemId ?? Info.CurrentLocation.Id;
            using (var con = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                con.Open();
                var parent = new WcfLocationGetter(con).GetByPrimaryKey(parentId);
                // The parent must exist, be a valid home location type, and grant the employee
                // EditLocations. If any of these fails, the connection is disposed and the picker
                // opens below.
                if (parent != null && parent.LocationType.IsValidGeneralHomeLocation() &&
                    new LocationTreeDb(con).PermissionCheck(Info.CurrentEmployee.Id, parentId, Permissions.EditLocations))
                {
                    CreateNewItem(parentId);
                    OnCreateNewResult(true);
                    return;
                }
            }
            // The picker lists only locations where the employee holds EditLocations. The choice,
            // or a cancel, comes back through OnHomeLocationPicked.
            new LocationTreePickerOverlayVM(Info, Permissions.EditLocations, GUIStrings.SelectHomeLocation, null,
                x => OnHomeLocationPicked(x, OnCreateNewResult)).Launch();
        }

        protected override void CreateNew(IObjectEditorSubUI editor, int homeLocationId)
        {
            if (editor is ILocationChildEditor locationEditor)
            {
                // Location child editors are told that the new item is a plain Location and get
                // the current permissions. Every other editor takes the base's default path.
                locationEditor.CreateNew(LocationTypes.Location, homeLocationId, mPermissions);
            }
            else
            {
                base.CreateNew(editor, homeLocationId);
            }
        }

        private void OnHomeLocationPicked(LocationTreeDisplay selection, Action<bool> OnCreateNewResult)
        {
            if (selection != null)
            {
                CreateNewItem(selection.Id);
                OnCreateNewResult(true);
            }
            else
            {
                // A cancelled pick clears the changed flag, so the half-made item does not count
                // as an unsaved edit, and then reports failure.
                IsChanged = false;
                OnCreateNewResult(false);
            }
        }

        public override void Dispose()
        {
            AuditTypesManager.Dispose();
            base.Dispose();
        }
    }
}
