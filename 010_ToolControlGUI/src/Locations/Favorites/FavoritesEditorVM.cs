/*
 * Shows the favourite locations of the location selected in a location tree, both those set on the
 * location itself and those it inherits from other locations in its tree branch, and lets the user
 * add or remove its own ones. ChangeSelection and CreateNew call Refresh, which reloads the list
 * from the database and rebuilds a sorted, filtered collection view on the UI thread. The add and
 * delete commands change only the in-memory list and then call OnChanged, which marks the editor
 * dirty, raises Changed and refreshes the view. GetUpdate reports the result back, and the edit
 * permission taken during Refresh gates both commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.ViewModels;

namespace ToolControlGUI.Locations.Favorites
{
    public class FavoritesEditorVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI, IDisposable
    {
        private bool mCanEditSelectedLocation;
        private bool mIsChanged;
        private bool mShow;
        private ObservableCollectionRange<FavoriteDisplay> mFavorites;
        private CollectionViewSource mFavoritesCollection;

        public FavoritesEditorVM(IDisplayManagerInfo info) : base(info)
        {
            // The backing collection is created on the UI thread, the same thread that later wraps
            // it in a CollectionViewSource in Refresh.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mFavorites = new ObservableCollectionRange<FavoriteDisplay>();
            });
            AddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FavoriteAdd)
            {
                CanExecuteDelegate = x => AddCommandCanExecute(),
                ExecuteDelegate = x => AddCommandExecute()
            };
            // The command parameter is cast to FavoriteDisplay, so a null parameter reaches
            // DeleteCommandCanExecute, which returns false for it.
            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FavoriteDelete)
            {
                CanExecuteDelegate = x => DeleteCommandCanExecute((FavoriteDisplay)x),
                ExecuteDelegate = x => DeleteCommandExecute((FavoriteDisplay)x)
            };
        }

        public ICollectionView FavoritesView { get; private set; }

        public bool Show
        {
            get => mShow;
            set
            {
                mShow = value;
                OnPropertyChanged(nameof(Show));
            }
        }

        public List<int> GetUpdate()
        {
            // Null means nothing was edited since the last Refresh. Otherwise the list holds every
            // favourite marked local, including unedited ones, and leaves out entries that are
            // only inherited.
            if (!mIsChanged) return null;
            //Database is updated with location trees, just need to report back the changed locations.
            return mFavorites.Where(fav => fav.IsLocal).Select(fav => fav.LocationPath.Id).ToList();
        }

        /// <summary>
        /// A negative id clears and hides the list without touching the database or permissions.
        /// Each relation's Id1 is the location that holds the favourite and Id2 is the favourite
        /// location. Example for id 5 with relations (5,9), (3,9) and (3,12): location 9 becomes
        /// local and inherited from 3, and location 12 becomes non-local and inherited from 3.
        /// </summary>
        private void Refresh(int id, bool[] permissions)
        {
            mIsChanged = false;
            List<FavoriteDisplay> favoritesDisplay;
            if (id < 0)
            {
                Show = false;
                favoritesDisplay = new List<FavoriteDisplay>();
            }
            else
            {
                List<WcfIdRelation> favorites = null;
                Dictionary<int, NameId> locationPaths = null;
                using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    var location = new WcfLocationGetter(conn).GetByPrimaryKey(id);
                    if (location.LocationType.SupportsFavorites())
                    {
                        favorites = new WcfLocationsFavoritesGetter(conn).FilterByLocationTreeBranch(id);

                        var locationTreeDb = new LocationTreeDb(conn);
                        // Each distinct location id is resolved to its path once, so an id that
                        // appears in several relations costs a single lookup.
                        locationPaths = favorites.SelectMany(fav => new List<int> { fav.Id1, fav.Id2 })
                                                 .Distinct()
                                                 .Select(locId => new NameId(locId, locationTreeDb.GetLocationPath(locId)))
                                                 .ToDictionary(nameId => nameId.Id);
                    }
                    // The permission array is indexed by the enum value, so it must be long enough
                    // for every edit-info permission the location types use.
                    mCanEditSelectedLocation = permissions[(int)location.LocationType.GetCanEditInfoPermission()];
                }
                if (favorites == null)
                {
                    //Manager has decided not to show favourites for this location type.
                    Show = false;
                    favoritesDisplay = new List<FavoriteDisplay>(0);
                }
                else
                {
                    //Manager has decided to show favourites for this location type.
                    Show = true;
                    favoritesDisplay = favorites.GroupBy(fav => fav.Id2).Select(favGrp =>
                    {
                        var locationPath = locationPaths[favGrp.Key];
                        // Relations whose holder is the selected location itself are excluded
                        // here; they only set isLocal below.
                        var inheritedFromLocations = favGrp.Where(fav => fav.Id1 != id).Select(fav => locationPaths[fav.Id1]).ToList();
                        var isLocal = favGrp.Any(fav => fav.Id1 == id);

                        return new FavoriteDisplay(locationPath, inheritedFromLocations, isLocal);
                    }).ToList();
                }
            }
            mFavorites.ClearAndAddRange(favoritesDisplay);
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // When a view already exists, its first sort description is carried over to the
                // rebuilt view. On the first load there is no view, so the list sorts ascending by
                // path display name.
                var oldSortDescription = FavoritesView?.SortDescriptions.FirstOrDefault();

                mFavoritesCollection = new CollectionViewSource { Source = mFavorites };
                FavoritesView = mFavoritesCollection.View;
                FavoritesView.Filter = Filter;
                OnPropertyChanged(nameof(FavoritesView));
                if (oldSortDescription != null)
                    FavoritesView.SortDescriptions.Add(oldSortDescription.Value);
                else
                    FavoritesView.SortDescriptions.Add(new SortDescription("LocationPath.DisplayName", ListSortDirection.Ascending));
            });
        }

        /// <summary>
        /// Wraps the base class's FilterPredicate in the delegate type that ICollectionView.Filter
        /// needs.
        /// </summary>
        private Predicate<object> Filter => (object item) => FilterPredicate(item);

        public ICommand AddCommand { get; }

        private void AddCommandExecute()
        {
            new FavoriteLocationTreePickerOverlayVM(mInfo, Permissions.FavoriteAdd, (newFavorite) => AddCommandExecute_Completion(newFavorite))
                .Launch();
        }

        private bool AddCommandCanExecute()
        {
            return mCanEditSelectedLocation;
        }

        /// <summary>
        /// A null result is ignored. A location that is already listed is not added twice: an
        /// inherited entry is marked local, and an entry that is already local is only reported.
        /// OnChanged still runs in both cases.
        /// </summary>
        private void AddCommandExecute_Completion(LocationTreeDisplay newFavorite)
        {
            if (newFavorite == null)
                return;

            var existingFavourite = mFavorites.FirstOrDefault(fav => fav.LocationPath.Id == newFavorite.Id);
            if (existingFavourite != null)
            {
                string confirmationMessage;
                if (existingFavourite.IsLocal)
                {
                    confirmationMessage = GUIStrings.AlreadyExists;
                }
                else
                {
                    existingFavourite.IsLocal = true;
                    confirmationMessage = GUIStrings.FavoritesAddWithInheritance;
                }
                new MessageOverlayVM(confirmationMessage, mInfo).Launch();
            }
            else
            {
                FavoriteDisplay favoriteDisplay;
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    // A newly picked location has no inheritance information, so it gets an empty
                    // inherited list until the next Refresh.
                    favoriteDisplay = new FavoriteDisplay(new NameId(newFavorite.Id, 
                                                                         new LocationTreeDb(conn).GetLocationPath(newFavorite.Id)),
                                                          null,
                                                          true);
                }
                mFavorites.Add(favoriteDisplay);
            }
            OnChanged();
        }

        public ICommand DeleteCommand { get; }

        /// <summary>
        /// Deleting only clears the local flag. The row is removed only when nothing else provides
        /// the favourite; otherwise it stays as an inherited entry and the user is told why.
        /// </summary>
        private void DeleteCommandExecute(FavoriteDisplay favoriteDisplay)
        {
            favoriteDisplay.IsLocal = false;
            if (favoriteDisplay.InheritedFromLocations.Count == 0)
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
            // Only local favourites can be deleted, since inherited ones belong to other
            // locations.
            if (favoriteDisplay?.IsLocal != true) return false;
            return mCanEditSelectedLocation;
        }

        public event Action Changed;
        public event Action ConflictingUpdate;

        private void OnChanged()
        {
            // The dirty flag must be set before Changed fires, so that handlers calling GetUpdate
            // get a list instead of null.
            mIsChanged = true;
            Changed?.Invoke();
            OnFilterRefresh();
        }

        protected override void OnFilterRefresh()
        {
            BaseThreadHelper.RefreshOnUIThread(FavoritesView);
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            Refresh(id, permissions);
        }

        /// <summary>
        /// The arguments are ignored; a new location starts with an empty, hidden list.
        /// </summary>
        public void CreateNew(int locationId, bool[] permissions)
        {
            Refresh(-1, null);
        }

        /// <summary>
        /// One row per favourite location. It holds the paths of the locations it is inherited from
        /// and whether the selected location also holds it.
        /// </summary>
        public class FavoriteDisplay
        {
            public FavoriteDisplay(NameId locationPath, List<NameId> inheritedFromLocations, bool isLocal)
            {
                LocationPath = locationPath;
                // A null list becomes an empty one, so InheritedFromLocations.Count in
                // DeleteCommandExecute is safe to read.
                InheritedFromLocations = inheritedFromLocations ?? new List<NameId>(0);
                // The string is built once, one path per line, and is not rebuilt when IsLocal
                // changes.
                InheritedFromDisplayString = string.Join(Environment.NewLine, InheritedFromLocations);
                IsLocal = isLocal;
            }

            public NameId LocationPath { get; }

            public List<NameId> InheritedFromLocations { get; }

            public string InheritedFromDisplayString { get; }

            public bool IsLocal { get; set; }
        }
    }
}
