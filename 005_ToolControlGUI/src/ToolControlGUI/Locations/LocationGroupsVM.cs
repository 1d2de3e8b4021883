/*
 * Lists the groups that can be linked to a location, each with a profile picker, and turns the
 * chosen profiles into relations to save. Selecting a location or starting a new one clears the
 * change flag and reloads the rows from the database. The view is then rebuilt and keeps the
 * previous sort. Editing a row calls back here, which sets IsChanged and raises Changed once, and
 * GetUpdateData turns the rows into relations. A group-update event reloads the rows only when
 * nothing is pending; otherwise it raises ConflictingUpdate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlGUI.AdminClient;
using Common.EventAggregator.Events;
using GuiShared.Events;
using ToolControlOperations;

namespace ToolControlGUI.Locations
{
  public class LocationGroupsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI, ILocationChildEditor
  {
    public LocationGroupsVM(IDisplayManagerInfo info) : base(info)
    {
      // The handler runs on a background thread because of ThreadOption.BackgroundThread, and
      // Dispose unsubscribes it.
      mInfo.EventManager.GetEvent<GroupUpdateEvent>().Subscribe(OnGroupUpdated, ThreadOption.BackgroundThread, true);
    }

    public override void Dispose()
    {
      mInfo.EventManager.GetEvent<GroupUpdateEvent>().Unsubscribe(OnGroupUpdated);
      base.Dispose();
    }

    protected override void OnFilterRefresh()
    {
      ICollectionView view = ProfilePickerView;
      // Before the first load there is no view yet, so there is nothing to refresh.
      if (view == null)
        return;

      BaseThreadHelper.RefreshOnUIThread(view, true, null);
    }

    private int mSelectedId;
    private CollectionViewSource mProfilePickerCollection;
    public ICollectionView ProfilePickerView { get; private set; }

    public bool IsChanged { get; set; }
    public event Action Changed;
    public event Action ConflictingUpdate;
    public string HeaderText => GUIStrings.Group;

    public void ChangeSelection(int id, bool[] permissions)
    {
      RefreshDisplay(id);
    }
    public void CreateNew(int locationId, bool[] permissions)
    {
      // Both CreateNew overloads load with -1, since a location that has not been saved has no id.
      RefreshDisplay(-1);
    }
    public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
    {
      RefreshDisplay(-1);
    }

    private void RefreshDisplay(int locationId)
    {
      // mSelectedId is stored so a later group update can reload the same location.
      mSelectedId = locationId;
      IsChanged = false;
      UpdateCollectionView(locationId);
    }

    private void UpdateCollectionView(int locationId)
    {
      List<ObjectProfilePicker> items;
      using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
      {
        conn.Open();
        // The getter gets OnSelectionChangedCallback for its rows and the current employee's id;
        // the connection is disposed before the view is rebuilt.
        items = new GroupsLocationsProfilesDb(conn).GetGroupsProfilePickerForLocation(locationId, mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
      }

      ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
      {
        // Reading the first sort description before replacing the view keeps the user's ordering;
        // on the first load the list is sorted by ObjectName ascending.
        SortDescription? sd = ProfilePickerView?.SortDescriptions.FirstOrDefault();

        mProfilePickerCollection = new CollectionViewSource { Source = items };
        ProfilePickerView = mProfilePickerCollection.View;
        ProfilePickerView.Filter = FilterPredicate;
        OnPropertyChanged(nameof(ProfilePickerView));

        if (sd != null)
          ProfilePickerView.SortDescriptions.Add(sd.Value);
        else
          ProfilePickerView.SortDescriptions.Add(new SortDescription(nameof(ObjectProfilePicker.ObjectName), ListSortDirection.Ascending));

      });
    }

    public List<WcfProfileRelation> GetUpdateData()
    {
      if (!IsChanged)
        return null;
      // Rows whose selected profile Id is -1 produce no relation, so picks of profile 5 for group
      // 2 and -1 for group 4 return just TargetID 2 with ProfileID 5.
      return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
        mProfilePickerCollection.Source as List<ObjectProfilePicker>)
          .Where(opp => opp.SelectedProfile.Id != -1)
          .Select(opp => new WcfProfileRelation
          {
            TargetID = opp.ObjectId,
            ProfileID = opp.SelectedProfile.Id
          }).ToList();
    }

    private void OnSelectionChangedCallback()
    {
      // Changed fires on the first edit only; later edits leave the flag set until RefreshDisplay
      // resets it.
      if (!IsChanged)
      {
        IsChanged = true;
        Changed?.Invoke();
      }
    }

    private void OnGroupUpdated(int updatedId)
    {
      // With unsaved edits, ConflictingUpdate is raised instead of reloading, so the user's picks
      // are not overwritten.
      if (IsChanged)
        ConflictingUpdate?.Invoke();
      else
        RefreshDisplay(mSelectedId);
    }

  }
}
