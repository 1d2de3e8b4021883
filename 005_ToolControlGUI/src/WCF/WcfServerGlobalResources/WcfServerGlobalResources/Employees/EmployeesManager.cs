/*
 * Runs the employee list screen: it loads the employees the current user may see at the current
 * location, filters them by name or customer id, finds an employee by badge scan, and starts
 * spreadsheet imports. The base display manager handles selection, editing, refresh and deletes,
 * and this class fills in the employee queries and filter rules. A location update reloads the
 * selected employee when its home location changed, so location-derived details stay current.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Importers;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
	public class EmployeesManager : BaseDisplayManager
    {
        public EmployeesManager(IDisplayManagerInfo info)
            : base(info, new AdminDisplayManagerConfig
            {
                DetailsControl = new EmployeeMainEditorVM(info),
                FilterChoices = new List<string>() { GUIStrings.Name, GUIStrings.CustomerId, GUIStrings.BadgeSearch, },
                ObjectUpdateEvent = info.EventManager.GetEvent<EmployeeUpdateEvent>(),
                AddPermission = Permissions.Modify, },
                ConditionLocations.EmployeesManager_ListSelectionChanged,
                ConditionLocations.EmployeesManager_AddNew,
                ConditionLocations.EmployeesManager_Copy,
                ConditionLocations.EmployeesManager_RefreshCollection,
                ConditionLocations.EmployeesManager_Delete,
                ConditionLocations.EmployeesManager_Import,
                ConditionLocations.EmployeesManager_FilterCollection,
                true)
        {
            // Replaces the default filter so both the deactivated switch and the employee fields
            // apply.
            ScreenObjectCollectionView.Filter = EmployeeListViewFilter;
            // Arrives on a background thread and must be unsubscribed in Dispose.
            info.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.BackgroundThread);
        }

        private void OnLocationUpdated(int locationId)
        {
            if (SelectedScreenObject is WcfEmployee emp)
            {
                // Only the selected employee is refreshed, and only when the updated location is
                // its home.
                if (emp.HomeLocationId == locationId)
                {
                    Log.Write("Employee home location updated, triggering update");
                    OnItemUpdated(emp.Id);
                }
            }
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            base.Dispose();
        }

        private bool EmployeeListViewFilter(object item)
        {
            // An employee shows only when its Deactivated flag equals ShowDeactivated, so the
            // active and deactivated lists never overlap.
            if (!(item is WcfEmployee wcfItem) || wcfItem.Deactivated != ShowDeactivated)
            {
                return false;
            }

            if (mMultiFilter?.IsActive == true)
            {
                // Choices are matched by label position, not a fixed index, so the order of
                // FilterChoices can change without breaking this.
                if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Name))
                {
                    return mMultiFilter.IsMatch(wcfItem.DisplayName);
                }

                if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.CustomerId))
                {
                    // Employees with no customer id never match a customer-id search.
                    return !string.IsNullOrEmpty(wcfItem.CustomerId) && mMultiFilter.IsMatch(wcfItem.CustomerId);
                }

                // Any other choice, such as badge search, matches nothing while filter text is
                // active.
                return false;
            }

            return true;
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            return GetAllEmployeesVisibleToCurrentEmployee(mInfo).Cast<IScreenObject>().ToList();
        }

        public static List<WcfEmployee> GetAllEmployeesVisibleToCurrentEmployee(IDisplayManagerInfo info)
        {
            var allEmployees = new List<WcfEmployee>();
            // With no current location the result is an empty list, not null.
            if (info.CurrentLocation != null)
            {
                using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    dbConnection.Open();
                    var db = new EmployeeDb(dbConnection);
                    var ltDb = new LocationTreeDb(dbConnection);
                    var emps = db.GetEmployeesForLocation(info.CurrentLocation.Id);
                    // Grouping by home location runs one permission check per location, not per
                    // employee; 50 employees across 3 home locations take 3 checks.
                    foreach (var locationGroup in emps.GroupBy(x => x.HomeLocationId))
                    {
                        // A failed check drops the whole group of employees at that home location.
                        if (ltDb.PermissionCheck(info.CurrentEmployee.Id, locationGroup.Key, Permissions.None))
                        {
                            foreach (var emp in locationGroup)
                            {
                                allEmployees.Add(emp);
                            }
                        }
                    }
                }
            }

            return allEmployees;
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            var empDb = new EmployeeDb(dbConnection);
            var emp = empDb.GetById(itemId);
            var ltDb = new LocationTreeDb(dbConnection);
            // Returns null when there is no current employee or location, when the id is unknown,
            // or when the user cannot see the employee's home location, so the item drops out of
            // the list.
            if (mInfo.CurrentEmployee != null && mInfo.CurrentLocation != null && emp != null &&
                ltDb.PermissionCheck(mInfo.CurrentEmployee.Id, emp.HomeLocationId, Permissions.None))
            {
                // Re-read for the current location rather than returning the plain record.
                return empDb.GetEmployeeForLocation(emp.Id, mInfo.CurrentLocation.Id);
            }

            return null;
        }

        protected override void FilterChoiceIndexChanged(int newIndex)
        {
            var badgeScanIndex = FilterDropDownChoices.IndexOf(GUIStrings.BadgeSearch);
            // Badge search does not filter by text; it opens a scan prompt and clears text and
            // selection, so the base text filter is skipped.
            if (newIndex == badgeScanIndex)
            {
                new UserScanRequestVM(GUIStrings.ScanBadge, OnBadgeScanReceived, mInfo, 10000).Launch();
                FilterText = string.Empty;
                SelectedScreenObject = null;
            }
            else
            {
                base.FilterChoiceIndexChanged(newIndex);
            }
        }

        private void OnBadgeScanReceived(string badge)
        {
            // A null badge means no scan was received, so the lookup is skipped but the choice is
            // still reset below.
            if (badge != null)
            {
                Log.Write("Received badge scan");
                int? empId;
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    empId = new EmployeeDb(dbConnection).GetByBadge(badge)?.Id;
                }

                if (empId != null)
                {
                    // A badge that matches an employee not in the loaded list still leaves nothing
                    // selected.
                    SelectedScreenObject = CollectionItems.FirstOrDefault(item => item.Id == empId.Value);
                }
                else
                {
                    SelectedScreenObject = null;
                    new MessageOverlayVM(GUIStrings.SearchNoMatch, mInfo, null).Launch();
                }
            }

            // Restore filter choice to Name search
            SelectedFilterChoiceIndex = FilterDropDownChoices.IndexOf(GUIStrings.Name);
        }

        protected override bool CanExecuteImport()
        {
            // Blocked while the details editor has unsaved edits, while the deactivated list is
            // shown, or when the GUI type does not support import.
            return DetailsControl?.IsChanged == false && // Must not be on any screen that could be edited
                   !ShowDeactivated && // Only allow if on not deactivated list
                   mInfo.GuiType.SupportsEmployeeSpreadsheetImport();
        }

        protected override void ExecuteImport()
        {
            // Imported employees take the current location as home, so a current location must be
            // set here.
            new EmployeeImporter(mInfo, mInfo.CurrentLocation.Id).StartImportProcessWithPermissionsCheck();
        }
    }
}
