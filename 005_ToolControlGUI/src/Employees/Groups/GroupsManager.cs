/*
 * Supplies the group queries for the groups display. The list holds groups under the current
 * location whose home location the signed-in employee may view. A single item is read only under
 * the same view check. A location update that matches the selected group's home location re-raises
 * an update for that group, and Dispose removes that subscription.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using Common;

using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlGUI.Subscriptions.ScheduledReports;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

using Events = GuiShared.Events;
using LocText = ToolControlSystem.LocalizedText.GUIStrings;

namespace ToolControlGUI.Employees.Groups
{
	/// <summary>
	/// Display manager for groups, configured with the group editor, a name filter, the group
	/// update event and View plus Add as the add permission.
	/// </summary>
	public class GroupsManager : BaseDisplayManager
	{

		public GroupsManager(IDisplayManagerInfo info)
			: base(info
				  , new AdminDisplayManagerConfig
				  {
					  DetailsControl = new GroupMainEditorVM(info),
					  FilterChoices = new List<string>
					  {
						  LocText.Name,												
					  },
					  ObjectUpdateEvent = info.EventManager.GetEvent<Events.GroupUpdateEvent>(),
					  AddPermission = Permissions.View | Permissions.Add
				  },
				  ConditionLocations.GroupsViewOnCreateClick,
				  ConditionLocations.GroupsViewOnSaveChangesClick,
				  ConditionLocations.GroupsViewOnDeleteClick,
				  ConditionLocations.GroupDisplayOnSelectionChange,
				  ConditionLocations.GroupDisplayOnEditCancel,
				  ConditionLocations.GroupProcessWcfUpdateResult)
		{
			mInfo.EventManager.GetEvent<Events.LocationUpdateEvent>().Subscribe(OnLocationUpdated);
		}

		void OnLocationUpdated(int locationId)
		{
			// Only a selected group whose home location is the updated one is refreshed; other
			// location updates are ignored.
			if (SelectedScreenObject is WcfGroup group && group.HomeLocationId == locationId)
			{
				Log.Write("Group home location updated, triggering update");
				OnItemUpdated(group.Id);
			}
		}

		public override void Dispose()
		{
			mInfo.EventManager.GetEvent<Events.LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
			base.Dispose();
		}

		protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
		{
			var groups = new List<IScreenObject>();

			var getter = new WcfGroupGetter( dbConnection );
			// Grouping by home location lets one permission check cover every group at that
			// location; ten groups at two home locations need two checks.
			var groupsByHomeLocation = getter.FilterByHomeLocationAncestor(mInfo.CurrentLocation.Id ).GroupBy(x => x.HomeLocationId);

			var database = new LocationTreeDb(dbConnection);
			foreach( var group in groupsByHomeLocation )
			{
				var hasPermission = database.PermissionCheck(mInfo.CurrentEmployee.Id, group.Key, Permissions.View);
				if (hasPermission)
				{
					groups.AddRange(group);
				}
			}

			return groups;
		}

		protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
		{
 			var groupsGetter = new WcfGroupGetter( dbConnection );
			var group = groupsGetter.GetByPrimaryKey(itemId);

			var locationTreeDb = new LocationTreeDb(dbConnection);
			// A missing employee, location or group returns null, as does a failed View check on
			// the group's home location.
			if (mInfo.CurrentEmployee != null && mInfo.CurrentLocation != null && group != null &&
				locationTreeDb.PermissionCheck( mInfo.CurrentEmployee.Id, 
				group.HomeLocationId, Permissions.View))
			{
				// The group is read again through GetByIdAndHomeLocationAncestor with the current
				// location id, so the result also depends on that location filter.
				return groupsGetter.GetByIdAndHomeLocationAncestor(group.Id, mInfo.CurrentLocation.Id);
			}

			return null;
		}
	}
}
