/*
 * Runs a badge-driven flow on a device overlay for adding an employee: badge scan, permission
 * check, location choice, profile choice, last name, first name, then a background save. Each step
 * runs inside an exception display handler that falls back to CancelCommandExecute, and launches
 * the next overlay from its callback, so the callbacks fix the order. The protected fields collect
 * the choices that later steps read, and the final save uses all of them. PromptForProfile only
 * cancels here, so a subclass must override it and call OnProfileSelected to get past the profile
 * step.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.Constants;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;

namespace GuiShared.Device.Employees
{
	/// <summary>
	/// Badge scan to start employee adding.
	/// </summary>
	public partial class EmployeeAddAtDeviceVM : AbstractStandardDeviceOverlayBaseVM
	{
		protected LocationTreeProfilePicker mSelectedLocationTree;
		protected NameId mSelectedProfile;
		protected WcfEmployee mEmployeeTarget;
		protected IDeviceInfoBase mDeviceInfo;
		// True if mEmployeeTarget is a new employee. This helps determine what we can assign
		protected bool mIsAddingNewEmployee;
		/// <summary>
		/// Optional caller hook, run once the overlay finishes.
		/// </summary>
		private Action mCallback;

		public EmployeeAddAtDeviceVM( IDeviceInfoBase deviceInfo, Action callback ) : base( "*New Employee", deviceInfo )
		{
			mDeviceInfo = deviceInfo;
			mCallback = callback;
		}

		/// <summary>
		/// Base finishing runs first, then the caller's callback if one was given.
		/// </summary>
		protected override void OnFinished()
		{
			base.OnFinished();
			mCallback?.Invoke();
		}

		public override void Activate()
		{
			ExceptionHelper.ExceptionDisplayHandler( ConditionLocations.EmployeeAdd_CreateDeleteInv, Info, () =>
			{
				// The scan result arrives in OnUserBadgeScan; an empty result is treated as cancel
				// there.
				new UserScanRequestVM( BadgeScanPrompt, OnUserBadgeScan, mDeviceInfo, 10000, true ).Launch();
			}, CancelCommandExecute );
		}

		protected virtual string BadgeScanPrompt => GUIStrings.ScanNewBadge;
		protected virtual string LastNameDefault => "";
		protected virtual string FirstNameDefault => "";
		protected virtual string LastNameUserPrompt => "Enter last name:";
		protected virtual string FirstNameUserPrompt => "Enter first name:";

		// We have a valid badge scan now determine what to do next
		private void OnUserBadgeScan( string badgeScan )
		{
			ExceptionHelper.ExceptionDisplayHandler( ConditionLocations.EmployeeAdd_Badge, Info, () =>
			{
				// User taps cancel
				if( string.IsNullOrEmpty( badgeScan ) )
				{
					CancelCommand.Execute( null );
					return;
				}

				WcfEmployee wcfEmployee;

				// Get employee by badge scan and check add permissions
				using( var conn = DalFactory.GetDbConnection( mDeviceInfo.DbConnectionString ) )
				{
					conn.Open();

					var employeeDb = new EmployeeDb( conn );
					wcfEmployee = employeeDb.GetByBadge( badgeScan );

					// Check add new employee permissions
					if( ( wcfEmployee == null ) && // Not assigning profiles
						( mDeviceInfo.DeviceLocation.LocationType.IsValidGeneralHomeLocation() == false ) &&	// Not a valid root location
						( new LocationTreeDb( conn ).PermissionCheck( mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.EventInfo.DeviceParentLocationId, Permissions.Add ) == false ) ) // Add permission
					{
						new MessageOverlayVM( "You don't have permission to add a new user", mDeviceInfo, CancelCommandExecute ).Launch();
						return;
					}
				}

				// A badge that already belongs to someone ends the flow after naming the owner;
				// nothing is changed.
				if( wcfEmployee != null )
				{
					mEmployeeTarget = wcfEmployee;
					mIsAddingNewEmployee = false;
					new MessageOverlayVM( "Badge belongs to: " + wcfEmployee.DisplayName, mDeviceInfo, () =>
					{
						CancelCommand.Execute( null );
					} ).Launch();
				}
				else
				{
					// Id -1 is the id passed to the profile picker query for this not-yet-saved
					// employee.
					mEmployeeTarget = new WcfEmployee
					{
						Id = -1,
						Badge = badgeScan
					};
					mIsAddingNewEmployee = true;

					PromptForLocation();
				}
			}, CancelCommandExecute );
		}

		private void PromptForLocation()
		{
			ExceptionHelper.ExceptionDisplayHandler( ConditionLocations.EmployeeAdd_Progression, Info, () =>
			{
				var locations = BuildSelectableProfileList( mDeviceInfo.DeviceLocation.Id, mIsAddingNewEmployee );
				// An empty list means no location on the walk up the tree had a grantable profile
				// the current employee may assign.
				if( locations.Count == 0 )
				{
					// No permissions, sorry
					new MessageOverlayVM( "You don't have permission to grant profiles to access this device", mDeviceInfo, CancelCommandExecute ).Launch();
					return;
				}

				ShowLocationSelect( locations );
			}, CancelCommandExecute );
		}

		/// <summary>
		/// Walks from the leaf location up through ParentId links, collecting nodes that have at
		/// least one grantable profile with a positive Id. For a new employee it also stops at the
		/// first node without Add permission. Example: leaf 5, parent 3, root 1 whose ParentId is 1
		/// gives [5,3,1], which is returned reversed as [1,3,5].
		/// </summary>
		private List<LocationTreeProfilePicker> BuildSelectableProfileList( int leafStartId, bool isNewEmployee )
		{
			List<LocationTreeProfilePicker> returnValue = new List<LocationTreeProfilePicker>();

			using( var conn = DalFactory.GetDbConnection( mDeviceInfo.DbConnectionString ) )
			{
				conn.Open();

				var steps = new EmployeeLocationProfilesDb( conn ).GetLocationsTreeProfilePickerForEmployee( mEmployeeTarget.Id, Info.CurrentEmployee.Id );
				var locationTreeDb = new LocationTreeDb( conn );
				var currentNode = steps.FirstOrDefault( t => t.Id == leafStartId );

				while( currentNode != null && currentNode.GrantableProfiles.Any( gp => gp.Id > 0 ) )
				{
					if( isNewEmployee && locationTreeDb.PermissionCheck( mDeviceInfo.CurrentEmployee.Id, currentNode.Id, Permissions.Add ) == false )
					{
						break;
					}

					returnValue.Add( currentNode );

					// A root location points to itself; without this stop the loop would revisit
					// it forever.
					if( currentNode.Id == currentNode.ParentId )
					{
						break;
					}
					currentNode = steps.FirstOrDefault( t => t.Id == currentNode.ParentId );
				}
			}

			// Reversed so the list runs from the topmost location down to the device's location.
			returnValue.Reverse();

			return returnValue;
		}

		protected void OnLocationSelected( LocationTreeProfilePicker selectedLocation )
		{
			ExceptionHelper.ExceptionDisplayHandler( ConditionLocations.EmployeeAdd_LocGrabbed, Info, () =>
			{
				if( selectedLocation == null )
				{
					CancelCommand.Execute( null );
				}
				else
				{
					mSelectedLocationTree = selectedLocation;

					var profileList = new List<NameId>();

					// Default profiles go first in priority order and are removed from the node's
					// own GrantableProfiles list, so the sorted remainder below does not repeat
					// them. This changes the selected node's list.
					foreach( var defaultProfile in ProfileDefaults.DefaultProfilesPriorityOrder )
					{
						var profile = selectedLocation.GrantableProfiles.FirstOrDefault( gp => gp.DisplayName == defaultProfile );
						if( profile != null )
						{
							profileList.Add( profile );
							selectedLocation.GrantableProfiles.Remove( profile );
						}
					}

					profileList.AddRange(
						selectedLocation.GrantableProfiles.Where( gp => gp.Id != -1 )
						.OrderBy( gp => gp.DisplayName )
					);

					PromptForProfile( profileList );
				}
			}, CancelCommandExecute );
		}

		/// <summary>
		/// Cancels by default; overriding code should show a picker and pass the choice to
		/// OnProfileSelected.
		/// </summary>
		protected virtual void PromptForProfile( List<NameId> grantableProfiles )
		{
			CancelCommand.Execute( null );
		}

		protected void OnProfileSelected( NameId selectedProfile )
		{
			ExceptionHelper.ExceptionDisplayHandler( ConditionLocations.EmployeeAdd_ProfileGrabbed, Info, () =>
			{
				mSelectedProfile = selectedProfile;
				if( selectedProfile == null )
				{
					CancelCommand.Execute( null );
				}
				else
				{
					// The selected location becomes the home location only if its type is a valid
					// general home location; otherwise its parent is used.
					if( mSelectedLocationTree.LocationType.IsValidGeneralHomeLocation() )
					{
						mEmployeeTarget.HomeLocationId = mSelectedLocationTree.Id;
					}
					else
					{
						mEmployeeTarget.HomeLocationId = mSelectedLocationTree.ParentId;
					}

					PromptForLastName();
				}
			}, CancelCommandExecute );
		}

		private void PromptForLastName()
		{
			ExceptionHelper.ExceptionDisplayHandler( ConditionLocations.EmployeeAdd_NameLast, Info, () =>
			{
				new TouchScreenKeyboardOverlayVM( Info, TouchScreenKeyboardKeySets.FullKeyboard, LastNameUserPrompt, LastNameDefault, x =>
				{
					// Null means the keyboard was cancelled; an empty string is still accepted as
					// a name.
					if( x != null )
					{
						mEmployeeTarget.LastName = x;
						PromptForFirstName();
					}
					else
					{
						CancelCommand.Execute( null );
					}
				} ).Launch();
			}, CancelCommandExecute );
		}

		private void PromptForFirstName()
		{
			ExceptionHelper.ExceptionDisplayHandler( ConditionLocations.EmployeeAdd_NameFirst, Info, () =>
			{
				new TouchScreenKeyboardOverlayVM( Info, TouchScreenKeyboardKeySets.FullKeyboard, FirstNameUserPrompt, FirstNameDefault, x =>
				{
					if( x != null )
					{
						mEmployeeTarget.FirstName = x;
						SaveEmployee();
					}
					else
					{
						CancelCommand.Execute( null );
					}
				} ).Launch();
			}, CancelCommandExecute );
		}

		private void SaveEmployee()
		{
			// The save runs as a background task and saves one profile relation, the chosen
			// profile at the chosen location. Any failure closes the flow through CancelCommand.
			ErrorHandlerFactory.BackgroundTaskWithDisplayHandler( ConditionLocations.EmployeeAdd_Save, Info, () =>
			{
				var update = new EmployeeGuiUpdater( new WcfEmployeeUpdate
				{
					Employee = mEmployeeTarget,
					LocationProfiles = new List<WcfProfileRelation>()
						{
							new WcfProfileRelation()
							{
								ProfileID = mSelectedProfile.Id,
								TargetID = mSelectedLocationTree.Id
							}
						}
				} );

				update.Execute( Info );

				// After the success message, CancelCommand ends the flow the same way a cancel
				// would.
				new MessageOverlayVM( GUIStrings.Success, Info, () =>
				{
					CancelCommand.Execute( null );
				} ).Launch();
			}, () =>
			{
				CancelCommand.Execute( null );
			} );
		}
	}
}
