/*
 * Drives a touch-screen browser over the location tree for choosing a work location.
 * WorkLocationSelectorLocation wraps each LocationTreeDisplay as a button, labels work locations
 * with an enabled mark and work-order nodes with a descendant count, and prefixes favorites with a
 * star. WorkLocationSelectorVM starts at an initial location id, and Refresh rebuilds Choices from
 * the favorites (only at that level) and the current parent's children, filtered by the employee's
 * permissions. Picking a work location, scanning a tag bound to one, or cancelling ends the
 * overlay through Finish and passes the chosen display, or null, to the callback. Other valid
 * parent nodes open as a new level, and Up and Home navigate back.
 */
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationSelectorLocation : IScreenObject, I_IdObject
    {
        /// <summary>
        /// Display name with descendant count.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string dn;
                // Work locations show a check or an X for whether they are enabled, and any other
                // type shows how many work locations lie under it; for example, a work-order node
                // named A with 3 work locations below reads A, a line break, then (3).
                if (LocationTD.LocationType == LocationTypes.WorkLocation)
                {
                    if (LocationTD.Enabled)
                        dn = LocationTD.DisplayName + Environment.NewLine + "✓";
                    else
                        dn = LocationTD.DisplayName + Environment.NewLine + "X";
                }
                else
                    dn = $"{LocationTD.DisplayName}{Environment.NewLine}({mWorkLocationDescendantCount})";
                // The star is added after the mark or count is chosen, so a favorite work location
                // reads as a star, the name, a line break, then the check.
                if (IsFavorite)
                {
                    return "★ " + dn;
                }
                else
                {
                    return dn;
                }
            }
        }
        /// <summary>
        /// Eligbile for speaking on menu entry
        /// </summary>
        public bool HighlightMe
        {
            get
            {
                // Only enabled work locations qualify, so work-order nodes are never flagged.
                return LocationTD.LocationType == LocationTypes.WorkLocation && LocationTD.Enabled;
            }
        }
        /// <summary>
        /// This is the id on the location tree table.
        /// </summary>
        public int Id
        {
            get
            {
                return LocationTD.Id;
            }
        }
        /// <summary>
        /// Location UI Option and other supporting text.
        /// </summary>
        public LocationTreeDisplay LocationTD { get; }
        /// <summary>
        /// True when the location is a favorite.
        /// </summary>
        public bool IsFavorite { get; }

        /// <summary>
        /// Cache number if descendants for performance at determining eligibility.
        /// </summary>
        private readonly int mWorkLocationDescendantCount;

        public WorkLocationSelectorLocation(LocationTreeDisplay locTree, bool isFavorite, int wlCount = 0)
        {
            LocationTD = locTree;
            IsFavorite = isFavorite;
            // wlCount defaults to zero, which is what work location entries get, since only
            // work-order entries pass a count.
            mWorkLocationDescendantCount = wlCount;
        }
    }

    public class WorkLocationSelectorVM : AbstractWorkLocationSelectorVM, IGenericButtonSelector
    {
        private readonly Action<LocationTreeDisplay> mWorkLocationCallback;
        private readonly WcfEmployee mEmployee;

        /// <summary>
        /// Counts how many levels the user has drilled below the starting or favorite level;
        /// Refresh uses the employee's alternate root view only while it is zero.
        /// </summary>
        private int mTreeTraversalDepth;
        private readonly int mInitialLocationId;

        /// <summary>
        /// Parent Location of the current display.
        /// Used to display descendants of this parent location.
        /// </summary>
        private LocationTreeDisplay mParentLocation;
        public LocationTreeDisplay ParentLocation
        {
            get
            {
                return mParentLocation;
            }
            private set
            {
                // Setting a new parent also sets the header text to its name, and an equal value
                // leaves the text untouched.
                if (mParentLocation != value)
                {
                    mParentLocation = value;
                    UserInstructions = mParentLocation.Name;
                }
            }
        }

        public WorkLocationSelectorVM(IDisplayManagerInfo info, WcfEmployee employee, int initialLocationId, string userInstructions, bool workOrderEntryEnabled,
            Action<LocationTreeDisplay> workLocationCallback, Action<string> workOrderCallback, WorkOrderUiOptions workOrderUiOption, bool speakPromptText, int inactivityTimeoutSecs)
            : base(info, userInstructions, workOrderEntryEnabled, workOrderCallback, workOrderUiOption, speakPromptText, inactivityTimeoutSecs)
        {
            mEmployee = employee;
            mInitialLocationId = initialLocationId;
            mWorkLocationCallback = workLocationCallback;
            // Loads the first level so that Choices is filled before the constructor returns.
            Refresh(initialLocationId);
        }

        protected override void SelectCommandExecute(object obj)
        {
            WorkLocationSelectorLocation selectorLocation = obj as WorkLocationSelectorLocation;
            var loc = selectorLocation.LocationTD;
            Common.Log.Write($"User input: ({loc.LocationType}) {loc.DisplayName}");

            // A favorite can sit anywhere in the tree, so picking one restarts the depth at zero,
            // while an ordinary pick goes one level deeper.
            if (selectorLocation.IsFavorite)
                mTreeTraversalDepth = 0;
            else
                mTreeTraversalDepth++;

            // A work location ends the overlay and returns that node, and a node whose type may
            // parent work locations opens as the new level; any other type is ignored.
            if (loc.LocationType == LocationTypes.WorkLocation)
            {
                Finish(() => { mWorkLocationCallback?.Invoke(loc); });
            }
            else if (LocationTypes.WorkLocation.IsParentTypeValid(loc.LocationType))
            {
                Refresh(loc.Id);
            }
        }

        protected override bool UpCommandCanExecute()
        {
            // Up is disabled at the top of the tree, where a node records itself as its own
            // parent.
            return ParentLocation != null && ParentLocation.ParentId != ParentLocation.Id;
        }

        protected override void UpCommandExecute()
        {
            // The depth never drops below zero, so moving up after a favorite jump cannot make it
            // negative.
            if (mTreeTraversalDepth > 0)
                mTreeTraversalDepth--;
            Refresh(ParentLocation.ParentId);
        }

        protected override bool HomeCommandCanExecute()
        {
            // Home stays enabled while the shown parent differs from the starting location, and
            // also when ParentLocation is null.
            return ParentLocation?.Id != mInitialLocationId;
        }

        protected override void HomeCommandExecute()
        {
            mTreeTraversalDepth = 0;
            Refresh(mInitialLocationId);
        }

        protected override void CancelCommandExecute()
        {
            Common.Log.Write($"User input");
            // Cancelling passes null instead of a location display.
            Finish(() => { mWorkLocationCallback?.Invoke(null); });
        }

        /// <summary>
        /// Using the tree builder, populate the choices collection.
        /// </summary>
        private void Refresh(int parentId)
        {
            // Each rebuild counts as user activity and clears any earlier scan error.
            ResetInactivityTimerCommand.Execute(null);
            ErrorDisplayMessage = string.Empty;
            List<IScreenObject> newChildren;
            bool hasSelectableChildren;
            using (var dba = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dba.Open();
                LocationTreeDb locationTreeDb = new LocationTreeDb(dba);
                ParentLocation = locationTreeDb.GetSingleLocationTreeDisplay(parentId);
                //Permission check on employee and level
                bool viewCheck = locationTreeDb.PermissionCheck((mEmployee).Id, parentId, Permissions.RestockToLocation);
                // These are the employee's restock and move permissions at the parent. moveCheck
                // also lets each non-favorite work location child be enabled without its own
                // query.
                bool moveCheck = locationTreeDb.PermissionCheck((mEmployee).Id, parentId, Permissions.MoveToWorkLocation);
                //Child permission setup
                List<LocationTreeDisplay> favorites = null;
                // Favorites appear only on the starting level. They are looked up on the device
                // location's branch when the event info has one, or else on the initial location's
                // branch, and each favorite's Id2 is turned into a tree display.
                if (parentId == mInitialLocationId)
                {
                    var getter = new WcfLocationsFavoritesGetter(dba);
                    var favIds = getter.FilterByLocationTreeBranch(Info.EventInfo?.DeviceLocationId ?? mInitialLocationId);
                    favorites = favIds.Select(fav => locationTreeDb.GetSingleLocationTreeDisplay(fav.Id2)).ToList();
                }
                // Favorites are listed before children, each group sorted by name, so one location
                // can appear both starred and unstarred.
                var children = locationTreeDb.GetChildLocationTreeDisplayNoParent(parentId);
                (hasSelectableChildren, newChildren) = ProcessRefreshChildren(favorites, children, moveCheck, locationTreeDb);
                if (!viewCheck && !moveCheck)
                {
                    // The list is replaced only when the employee has neither permission here, no
                    // work location below can be picked, and the user is at depth zero; it is then
                    // rebuilt as a flat list from the employee's work location root.
                    if (!hasSelectableChildren && mTreeTraversalDepth == 0)
                    {
                        // Only allow view and move permissions below the alt home location
                        children = TreeBuilder.BuildWorkLocationAltRootFlatView(locationTreeDb.GetWorkLocationRootDisplay(mEmployee.Id));
                        // The header switches to the root location, and the rebuilt list passes
                        // false, so each work location in it needs its own move permission.
                        ParentLocation = locationTreeDb.GetSingleLocationTreeDisplay(ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID);
                        (hasSelectableChildren, newChildren) = ProcessRefreshChildren(favorites, children, false, locationTreeDb);
                    }
                }
            }
            // Final update
            Choices.ClearAndAddRange(newChildren);
            OnPropertyChanged("Choices");

            OverrideChoicesText = null;
            // An empty list shows a prompt instead: the scan-work-order hint when work order entry
            // is on, otherwise the no-work-locations message.
            if (Choices.Count == 0)
            {
                OverrideChoicesText = mWorkOrderEntryEnabled ? GUIStrings.ScanWorkOrder : GUIStrings.NoWorkLocations;
            }
        }

        /// <summary>
        /// Returns the button list together with whether any work location was enabled. Work-order
        /// nodes are always enabled but do not count as selectable, and every other location type
        /// is dropped.
        /// </summary>
        private (bool hasSelectableChild, List<IScreenObject> newChildren) ProcessRefreshChildren(IEnumerable<LocationTreeDisplay> favorites, IEnumerable<LocationTreeDisplay> children, bool canWorkLocationParent, LocationTreeDb locationTreeDb)
        {
            bool hasSelectableChild = false;
            List<IScreenObject> newChildren = new List<IScreenObject>();
            void AddLocationTreeDisplaysToWorkLocationSelectorLocationList(IEnumerable<LocationTreeDisplay> displays, bool isFavorite)
            {
                foreach (var child in displays.OrderBy(ltd => ltd.Name))
                {
                    switch (child.LocationType)
                    {
                        case LocationTypes.WorkOrder:
                            // Each work-order node costs one count query, and that count is used
                            // in its label.
                            int subCount = locationTreeDb.GetCountOfWorkLocationsUnderLocationId(child.Id);
                            child.Enabled = true;
                            newChildren.Add(new WorkLocationSelectorLocation(child, isFavorite, subCount));
                            break;
                        case LocationTypes.WorkLocation:
                            // Non-favorite children of a parent where the employee may move are
                            // enabled without a query; favorites, and children elsewhere, each
                            // need their own MoveToWorkLocation check.
                            if (!isFavorite & canWorkLocationParent)
                            {
                                child.Enabled = true;
                            }
                            else
                            {
                                child.Enabled = locationTreeDb.PermissionCheck(mEmployee.Id, child.Id, Permissions.MoveToWorkLocation);
                            }
                            // Work locations that are not enabled are left out of the list
                            // entirely.
                            if (child.Enabled)
                            {
                                hasSelectableChild = true;
                                newChildren.Add(new WorkLocationSelectorLocation(child, isFavorite));
                            }
                            break;
                    }
                }
            }
            // favorites is null on every level except the starting one.
            if (favorites is object)
                AddLocationTreeDisplaysToWorkLocationSelectorLocationList(favorites, true);
            AddLocationTreeDisplaysToWorkLocationSelectorLocationList(children, false);
            return (hasSelectableChild, newChildren);
        }

        protected override bool HandleScanEvent(UserScanData scan)
        {

            // Returns true whenever the scanned value matches a tag, whether or not it led to a
            // selection, and returns false only when no tag matches.
            using (var dba = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dba.Open();
                TagDb tagDb = new TagDb(dba);
                var tag = tagDb.GetByTag(scan.ScanValue);
                if (tag is object)
                {
                    if (tag.LocationID is object)
                    {
                        var locGetter = new WcfLocationGetter(dba);
                        var loc = locGetter.GetByPrimaryKey(tag.LocationID.Value);
                        if (loc is object)
                        {
                            // Only active work locations are accepted; other types and deactivated
                            // locations fall through to the invalid-scan message.
                            if (loc.LocationType == LocationTypes.WorkLocation && !loc.Deactivated)
                            {
                                Common.Log.Write($"User selected work location {loc.DisplayName} via tag scan");
                                LocationTreeDb ltdb = new LocationTreeDb(dba);
                                // A scanned location always gets its own move-permission check,
                                // whatever the permissions at the current parent.
                                if (ltdb.PermissionCheck(mEmployee.Id, loc.Id, Permissions.MoveToWorkLocation))
                                {
                                    // The parent id is looked up so that the returned display
                                    // carries a ParentId, as displays from tree picks do.
                                    var parentId = ltdb.GetParentLocationLoggingForLocationId(loc.Id);
                                    Finish(() => { mWorkLocationCallback?.Invoke(new LocationTreeDisplay(loc, parentId)); });
                                    return true;
                                }
                                else
                                {
                                    Common.Log.Write("User does not have permissions to the selected work location");
                                    ErrorDisplayMessage = $"{GUIStrings.InsufficientPermissions}: {loc.DisplayName}";
                                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Accept_Negative_1));
                                    // A permission failure keeps the overlay open with an error
                                    // and a negative sound, and still consumes the scan.
                                    return true;
                                }
                            }
                            else
                            {
                                Common.Log.Write($"User selected {loc.Id}: {loc.DisplayName} via tag scan, not a valid work location {(loc.Deactivated ? " (DEACTIVATED)" : loc.LocationType.ToString())}");
                            }
                        }
                        else
                        {
                            Common.Log.Write(Common.Log.Type.WARN, $"Expected location for id {tag.LocationID.Value} not found");
                        }
                    }
                    else
                    {
                        Common.Log.Write($"User tag scan does not have associated location: {tag.LogInfo()}");
                    }
                    // A tag without a location, a location that cannot be found, and a location
                    // that is not an active work location all share this message and sound.
                    ErrorDisplayMessage = GUIStrings.InvalidScanForWorkLocation;
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Scan_Fragment));
                    return true;
                }
            }
            return false;
        }
    }
}
