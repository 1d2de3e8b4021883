/*
 * Builds the employee editor from child editors (info, ID card, locations, groups, subscriptions,
 * certifications, attachments), each registered with the base through AddChildEditor. Their state
 * is merged into one WcfEmployeeUpdate, which is handed on wrapped in an EmployeeGuiUpdater.
 * Creating a new employee either places it at the current location or first asks for a home
 * location through a picker overlay, and the outcome goes to the caller's callback. A
 * custody-transfer command is enabled only for saved employees and caches its permission result
 * for the signed-in employee's id.
 */
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using Common;


using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;

using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;

using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlGUI.Subscriptions;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlGUI.Employees.Certifications;

using LocText = ToolControlSystem.LocalizedText.GUIStrings;


namespace ToolControlGUI.Employees
{
	public class EmployeeMainEditorVM : AbstractMainEditorVM
	{
		bool mCurrentEmployeeCanCustodyTransfer;
		/// <summary>
		/// Id of the employee whose custody-transfer permission is cached in the field above; -1
		/// means nothing is cached yet, so the first CanExecute call queries the database.
		/// </summary>
		int mCurrentEmployeeCustodyTransferPermissionChecked = -1;


		public EmployeeMainEditorVM(IDisplayManagerInfo info)
			: base(info, ConditionLocations.Employee, true)
		{
			InfoEditor = new EmployeeInfoEditorVM(info);
			AddChildEditor(InfoEditor);

			IdCard = new EmployeeIdCardVM(info);
			AddChildEditor(IdCard);
			
			LocationsEditor = new EmployeeLocationsVM(info);
			AddChildEditor(LocationsEditor);

			GroupsEditor = new EmployeeGroupsVM(info);
			AddChildEditor(GroupsEditor);

			SubscriptionsEditor = new EmployeeSubscriptionsVM(info);
			AddChildEditor(SubscriptionsEditor);

			CertificationsEditor = new EmployeeCertificationsEditorVM(info);
			AddChildEditor(CertificationsEditor);

			AttachmentsVM = new AttachmentsVM(info, WcfAttachmentInfoTransferRequest.ObjectTypes.Employees, true);
			AddChildEditor(AttachmentsVM);

			// The command's enabled state and action are the two private methods at the end of the
			// class.
			CustodyTransferIssuedToolsCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.EmployeeCustodyTranserIssuedTools, HandlerType.Local)
			{
				CanExecuteDelegate = x => CustodyTransferIssuedToolsCommandCanExecute(),
				ExecuteDelegate = x => CustodyTransferIssuedToolsCommandExecute()
			};
		}

		public override void Dispose()
		{
			IdCard?.Dispose();
			base.Dispose();
		}

		public override void GetUpdate(System.Action<IGuiUpdaterManager> callback)
		{
			// Access and PIN changes come from the info editor; the optional editors below may
			// yield null, which is passed on as is.
			var employeeUpdate = new WcfEmployeeUpdate
			{
				Employee = InfoEditor.Employee,
				EmployeeAccess = InfoEditor.GetEmployeeAccessUpdate(),
				EmployeePin = InfoEditor.GetEmployeePinUpdate(),
			};

			employeeUpdate.LocationProfiles = LocationsEditor?.GetUpdateData();
			employeeUpdate.Groups = GroupsEditor?.GetUpdateData();
			// A null editor or a null result leaves Certifications null; otherwise the updates are
			// copied into a list.
			employeeUpdate.Certifications = CertificationsEditor?.GetUpdate()?.ToList();

			// The image path chosen in the info editor is passed to the updater together with the
			// employee update.
			callback(new EmployeeGuiUpdater(employeeUpdate, InfoEditor.NewImageFilePath));
		}

		public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
		{
			var employeeUpdate = new WcfEmployeeUpdate();
			employeeUpdate.Employee = InfoEditor.Employee;
			// Only the employee record is sent for delete or restore; access, locations and groups
			// stay null.
			employeeUpdate.EmployeeAccess = null;
			employeeUpdate.LocationProfiles = null;
			employeeUpdate.Groups = null;

			// Delete is a deactivation: restore false sets Deactivated true, and the flag is
			// written onto the same object the info editor holds.
			employeeUpdate.Employee.Deactivated = !restore;

			return new EmployeeGuiUpdater(employeeUpdate, null);
		}

		public EmployeeInfoEditorVM InfoEditor { get; }

		public EmployeeIdCardVM IdCard { get; }

		protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
		{
			// A selection that is not a WcfEmployee gives -1 instead of a location id.
			var e = newSelection as WcfEmployee;
			if (e == null)
			{
				return -1;
			}

			return e.HomeLocationId;
		}

		// overriding create new item so we can present a location picker to the employee selecting the 
		// home location for the newly created employee
		public override void CreateNewItem(System.Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
		{
			using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				dbConnection.Open();

				var locationTreeDb = new LocationTreeDb(dbConnection);
				var locationGetter = new WcfLocationGetter(dbConnection);
				var currentEmployeesLocation = locationGetter.GetByPrimaryKey(Info.CurrentLocation.Id);
				// if the employee has new permissions for adding to the current location and the current location
				// is valid for an employee's home locatio, just assign the new employee to the current location
				// rather than show a picker
				if (locationTreeDb.PermissionCheck(Info.CurrentEmployee.Id, Info.CurrentLocation.Id, Permissions.Add)
					&& currentEmployeesLocation.LocationType.IsValidGeneralHomeLocation())
				{
					// Shortcut path: the current location becomes the home location and success is
					// reported at once, with no picker.
					CreateNewItem(Info.CurrentLocation.Id, null);
					OnCreateNewResult(true);
				}
				else // show a picker with locations that convers all edits
				{
					// The picker offers locations where the user has Add permission; its
					// selection, or null when dismissed, goes to OnHomeLocationPicked, which then
					// calls OnCreateNewResult.
					var pickerOverlay = new LocationTreePickerOverlayVM(Info, 
						Permissions.Add, 
						LocText.SelectHomeLocation, 
						null, 
						x => OnHomeLocationPicked(x, OnCreateNewResult));

					pickerOverlay.Launch();
				}
			}
		}

		public override bool CanAddRemoveSelectedItem()
		{
			// prevent a user removing himself
			if (mPermissions != null && mSelectedId != Info.CurrentEmployee?.Id)
			{
				// The permissions array is indexed by the Permissions value cast to int; when no
				// permissions are loaded, or the selected item is the signed-in employee, removal
				// is refused.
				return mPermissions[(int)Permissions.Remove];
			}

			return false;
		}

		void OnHomeLocationPicked(ToolControlSystem.DisplayClasses.LocationTreeDisplay selection, System.Action<bool> OnCreateNewResult)
		{
			// A null selection means the picker was dismissed: IsChanged is cleared so the
			// abandoned new item leaves no pending edits, and false is reported.
			if (selection != null)
			{
				CreateNewItem(selection.Id, null);
				OnCreateNewResult(true);
			}
			else
			{
				IsChanged = false;
				OnCreateNewResult(false);
			}
		}


		public EmployeeLocationsVM LocationsEditor { get; }
		public EmployeeGroupsVM GroupsEditor { get; }
		public EmployeeSubscriptionsVM SubscriptionsEditor { get; }
		public AttachmentsVM AttachmentsVM { get; }
		public EmployeeCertificationsEditorVM CertificationsEditor { get; }

		public ICommand CustodyTransferIssuedToolsCommand { get; }

		bool CustodyTransferIssuedToolsCommandCanExecute()
		{
			// A new, unsaved employee has nothing issued to transfer.
			if (IsNew)
			{
				return false;
			}
			// The cache is keyed on the signed-in employee id, so after another user signs in the
			// permission is checked again.
			if (mCurrentEmployeeCustodyTransferPermissionChecked != Info.CurrentEmployee.Id)
			{
				using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
				{
					dbConnection.Open();
					// The three permission flags are joined with bitwise OR and checked in one
					// call that takes no location id.
					mCurrentEmployeeCanCustodyTransfer = new LocationTreeDb(dbConnection).PermissionCheck(Info.CurrentEmployee.Id, Permissions.Enter | Permissions.Check | Permissions.CheckHomeLocation);
					mCurrentEmployeeCustodyTransferPermissionChecked = Info.CurrentEmployee.Id;
				}
			}

			return mCurrentEmployeeCanCustodyTransfer; 
		}

		void CustodyTransferIssuedToolsCommandExecute()
		{
			// -1 stays when the GUI type is not in the devices table or the current device has no
			// inventory location.
			int inventoryLocationId = -1;
			if (Info.GuiType.IsInDevicesTable())
			{
				using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
				{
					dbConnection.Open();
					inventoryLocationId = new WcfDeviceGetter(dbConnection).GetForCurrentDevice()?.InventoryLocationId ?? inventoryLocationId;
				}
			}

			var summaryVM = new Tools.IssuedTools.CustodyBulkTransferVM(Info, null, null, inventoryLocationId );
			summaryVM.Launch();
			// The transfer starts after the overlay is launched, for the employee held by the info
			// editor.
			summaryVM.TransferCustody(InfoEditor.Employee);
		}
	}
}
