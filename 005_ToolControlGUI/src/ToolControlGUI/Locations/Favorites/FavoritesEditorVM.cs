/*
 * View model for the favorites sub-editor of a location. It loads the favorite relations for the
 * selected location's branch from the database, groups them into one row per favorite location,
 * and exposes the rows through a filtered, sorted collection view. ChangeSelection and CreateNew
 * rebuild the rows through Refresh. The Add and Delete commands edit the rows in memory, mark them
 * changed and raise Changed. GetUpdate then returns the ids of the favorites the selected location
 * lists itself, or null if nothing changed since the last refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.History;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using System.Windows;

namespace ToolControlGUI.Locations.Favorites
{

    public class FavoritesEditorVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        private CollectionViewSource mFavoritesCollection;
        public ICollectionView FavoritesView { get; private set; }

        public event Action Changed;
        public event Action ConflictingUpdate;

        /// <summary>
        /// One row per favorite location: InheritedFromLocations holds the other locations in the
        /// branch that also list it, and IsLocal tells whether the selected location lists it
        /// itself.
        /// </summary>
        public class FavoriteDisplay
        {
            public FavoriteDisplay(NameId locationPath, List<NameId> inheritedFromLocations, bool isLocal)
            {
                LocationPath = locationPath;
                // A null list becomes empty, so the display string is empty and the Count check in
                // DeleteCommandExecute still works.
                InheritedFromLocations = inheritedFromLocations ?? new List<NameId>(0);
                InheritedFromDisplayString = string.Join(Environment.NewLine, InheritedFromLocations);
                IsLocal = isLocal;
            }

            public NameId LocationPath { get; }
            public List<NameId> InheritedFromLocations { get; }
            public string InheritedFromDisplayString { get; }
            /// <summary>
            /// Settable because Add and Delete switch it on an existing row instead of replacing
            /// the row.
            /// </summary>
            public bool IsLocal { get; set; }
        }

        private ObservableCollectionRange<FavoriteDisplay> mFavorites;

        public FavoritesEditorVM(IDisplayManagerInfo info) : base(info)
        {

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mFavorites = new ObservableCollectionRange<FavoriteDisplay>();
            });

            AddCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.LOCMAP_EDIT_ADD, HandlerType.Local)
            {
                CanExecuteDelegate = x => AddCommandCanExecute(),
                ExecuteDelegate = x => AddCommandExecute()
            };

            DeleteCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.LOCMAP_EDIT_DELETE, HandlerType.Local)
            {
                CanExecuteDelegate = x => DeleteCommandCanExecute((FavoriteDisplay)x),
                ExecuteDelegate = x => DeleteCommandExecute((FavoriteDisplay)x),
            };
        }

        private bool mShow = false;
        public bool Show
        {
            get => mShow;
            set
            {
                mShow = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null means unchanged; an empty list means every local favorite was removed.
        /// </summary>
        public List<int> GetUpdate()
        {
            if(mIsChanged)
            {
                return mFavorites
                .Where(fav => fav.IsLocal)
                .Select(fav => fav.LocationPath.Id)
                .ToList();
            }

            return null;
        }

        private bool mCanEditSelectedLocation = false;
        private bool mIsChanged = false;

        /// <summary>
        /// Clears the changed flag, then rebuilds all rows from the database, so any unsaved edits
        /// are dropped. A negative id means nothing is selected.
        /// </summary>
        private void Refresh(int id, bool[] permissions)
        {
            
            mIsChanged = false;

            List<FavoriteDisplay> favoriteDisplays;

            if (id < 0)//Show false when no selected node
            {
                Show = false;
                favoriteDisplays = new List<FavoriteDisplay>();
            }
            else
            {
                WcfLocation location;
                //If null, then the new location is not a location type that is capable of showing favorites


                List<WcfIdRelation> favorites = null;
                Dictionary<int,NameId> locationPaths = null;

                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                   // The location is read outside the using block to pick the edit permission, and
                   // this happens whether or not its type supports favorites.
                   location= new WcfLocationGetter(conn).GetByPrimaryKey(id);

                    if (location.LocationType.SupportsFavorites())
                    {
                        favorites = new WcfLocationsFavoritesGetter(conn).FilterByLocationTreeBranch(id);

                        LocationTreeDb treeDb = new LocationTreeDb(conn);

                        // Every location id on either side of a relation is resolved to its path
                        // once and keyed by id for the lookups in the grouping below.
                        locationPaths = favorites
                            .SelectMany(fav => new List<int> {fav.Id1, fav.Id2})
                            .Distinct()
                            .Select(locId => new NameId (locId, treeDb.GetLocationPath(locId,-1)))
                            .ToDictionary(nameId => nameId.Id);
                    }
                }

                // The permissions array is indexed by the enum value of the type's edit
                // permission. CreateNew passes null, but with id -1, so it never gets this far.
                mCanEditSelectedLocation = permissions[(int)location.LocationType.GetCanEditInfoPermission()];


                if (favorites == null)//location not capable of supporting favorites
                {
                    Show = false;
                    favoriteDisplays = new List<FavoriteDisplay>(0);
                }
                else
                {
                    Show = true;
                    // Relations are grouped by Id2, the favorite. For example, with selected id 5
                    // and relations (5,9), (2,9) and (2,7), the result is row 9, local and
                    // inherited from 2, and row 7, not local and inherited from 2.
                    favoriteDisplays = favorites
                            .GroupBy(fav => fav.Id2)
                            .Select(favGrp => {

                                NameId name = locationPaths[favGrp.Key];

                                List<NameId> inherited = favGrp
                                .Where(fav => fav.Id1 != id)
                                .Select(fav => locationPaths[fav.Id1])
                                .ToList();

                                bool locally = favGrp.Any(fav => fav.Id1 == id);

                                return new FavoriteDisplay(name, inherited, locally);
                            }).ToList();
                }
            }

            // The rows are replaced in place, and the view built over them is recreated below.
            mFavorites.ClearAndAddRange(favoriteDisplays);

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => 
            {
                // The old view's first sort description is captured before the view is replaced,
                // so the sort can be reapplied to the new one.
                ICollectionView oldView = FavoritesView;
                SortDescription? oldSortDescription = oldView?.SortDescriptions.FirstOrDefault();


                // Bindings are told about the new view before its sort is added.
                mFavoritesCollection = new CollectionViewSource() { Source = mFavorites };
                FavoritesView = mFavoritesCollection.View;
                FavoritesView.Filter = Filter;

                OnPropertyChanged(nameof(FavoritesView));

                if (oldSortDescription.HasValue)
                {
                    FavoritesView.SortDescriptions.Add(oldSortDescription.Value);
                }
                else
                {
                    // Sort for the first build: ascending by the display name of the favorite's
                    // path.
                    FavoritesView.SortDescriptions.Add(new SortDescription($"{nameof(FavoriteDisplay.LocationPath)}.{nameof(FavoriteDisplay.LocationPath.DisplayName)}", ListSortDirection.Ascending));
                }
            });


        }

        #region Filter

        /// <summary>
        /// Each read creates a new predicate that forwards to the base class's FilterPredicate.
        /// </summary>
        private Predicate<object> Filter => new Predicate<object>((item) => FilterPredicate(item));

        #endregion

        #region Commands
        public ICommand AddCommand { get; }

        private void AddCommandExecute()
        {
            // Opens a location picker limited by the favorite-choosing permission. The callback
            // runs once a location is chosen, or with null on cancel.
            new FavoriteLocationTreePickerOverlayVM(mInfo, Permissions.CanChooseFavoriteLocation, (newFavorite) => 
            {
                if(newFavorite == null)//needed because Cancel execution on the FavoriteLocationTreePickerOverlayVM overlay calls the delegate
                {
                    return;
                }

                // Rows are matched by location id. A row that is already local is only reported. A
                // row that is only inherited is made local, and the user is told it also stays
                // inherited.
                FavoriteDisplay locationAlreadyThere = mFavorites.FirstOrDefault(fav => fav.LocationPath.Id == newFavorite.Id);
                if(locationAlreadyThere != null)
                {
                    string msg;

                    if (locationAlreadyThere.IsLocal)
                    {
                        msg = GUIStrings.AlreadyExists;
                    }
                    else
                    {
                        locationAlreadyThere.IsLocal = true;
                        msg = GUIStrings.FavoritesAddWithInheritance;
                    }

                    new MessageOverlayVM(msg, mInfo).Launch();

                }
                else
                {
                    FavoriteDisplay fav;
                    using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        conn.Open();
                        LocationTreeDb treeDb = new LocationTreeDb(conn);

                        // A newly picked location gets its own row, which is local with no
                        // inherited sources.
                        fav = new FavoriteDisplay(new NameId(newFavorite.Id, treeDb.GetLocationPath(newFavorite.Id)), null, true);
                    }


                    mFavorites.Add(fav);

                }

                // This runs in every non-cancelled case, including the "already exists" case, so
                // GetUpdate will then return a list.
                OnChanged();

            }).Launch();
        }

        private bool AddCommandCanExecute()
        {
            return mCanEditSelectedLocation;
        }


        public ICommand DeleteCommand { get; }

        /// <summary>
        /// The row is removed only if no other location in the branch lists it. Otherwise it stays
        /// as an inherited row and the user is told.
        /// </summary>
        private void DeleteCommandExecute(FavoriteDisplay favoriteDisplay)
        {
            favoriteDisplay.IsLocal = false;

            if(favoriteDisplay.InheritedFromLocations.Count == 0)
            {
                mFavorites.Remove(favoriteDisplay);
            }
            else
            {
                new MessageOverlayVM(GUIStrings.FavoritesDeleteWithInheritance, mInfo).Launch();
            }
            
            OnChanged();
        }

        protected bool DeleteCommandCanExecute(FavoriteDisplay favoriteDisplay)
        {
            // Only rows that the selected location lists itself can be deleted, and only with edit
            // permission.
            if (favoriteDisplay?.IsLocal != true)
            {
                return false;
            }

            return mCanEditSelectedLocation;
        }
        #endregion


        /// <summary>
        /// Marks the rows changed for GetUpdate, notifies the owner, and refreshes the view so the
        /// filtered and sorted rows reflect the edit.
        /// </summary>
        private void OnChanged()
        {
            mIsChanged = true;
            Changed?.Invoke();
            OnFilterRefresh();
        }

        protected override void OnFilterRefresh()
        {
            BaseThreadHelper.RefreshOnUIThread(FavoritesView, true); 
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            Refresh(id, permissions);
        }

        /// <summary>
        /// The arguments are not used. The editor is cleared and hidden, as when no location is
        /// selected.
        /// </summary>
        public void CreateNew(int locationId, bool[] permissions)
        {
            Refresh(-1, null);
        }
    }
}
