using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolStatus;

//------------------------------------------------------------------------
/// <summary>
/// Abstract tool status control VM
/// </summary>
public abstract class AbstractToolStatusControlVM : NotifyPropertyChangedBase
{
    #region Private Members
    /// <summary>
    /// The main info class
    /// </summary>
    protected readonly IDisplayManagerInfo mInfo;

    /// <summary>
    /// The status types
    /// </summary>
    protected readonly IEnumerable<WcfStatusType> mStatusTypes;

    /// <summary>
    /// The permissions for the current user.
    /// </summary>
    protected bool[] mPermissions;

    /// <summary>
    /// The available status types collection source
    /// </summary>
    protected CollectionViewSource mAvailableStatusTypesSource;

    /// <summary>
    /// The available status types collection
    /// </summary>
    protected readonly ObservableCollectionRange<ScreenObjectSelectorDisplay> mAvailableStatusTypesCollection = new ();

    /// <summary>
    /// The no available types flag
    /// </summary>
    private bool mNoAvailableTypes;

    /// <summary>
    /// The no active statuses flag
    /// </summary>
    private bool mNoActiveStatuses;

    /// <summary>
    /// The tool statuses collection view source
    /// </summary>
    protected CollectionViewSource mToolStatusesCollectionViewSource;
    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="info">The main info class</param>
    /// <param name="statusTypes">The collection of status types</param>
    protected AbstractToolStatusControlVM(IDisplayManagerInfo info, IEnumerable<WcfStatusType> statusTypes)
    {
        mInfo = info;
        mStatusTypes = statusTypes;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Refreshes the collection views
    /// </summary>
    public void Refresh()
    {
        // Tool statuses are refreshed before the available types because type visibility is
        // computed from the active statuses.
        RefreshToolStatuses();
        RefreshAvailableStatusTypes();
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// The available status types collection view.
    /// </summary>
    public ICollectionView AvailableStatusTypesCollectionView { get; private set; }

    /// <summary>
    /// The tool statuses collection view
    /// </summary>
    public ICollectionView ToolStatusesCollectionView { get; private set; }
    #endregion

    #region Public Abstract Properties
    /// <summary>
    /// Command to add a status
    /// </summary>
    public abstract ICommand AddStatusCommand { get; }

    /// <summary>
    /// Command to do diagnostics
    /// </summary>
    public abstract ICommand DiagnosticsCommand { get; }

    /// <summary>
    /// Command to edit
    /// </summary>
    public abstract ICommand EditCommand { get; }

    /// <summary>
    /// The tool status collection
    /// </summary>
    public abstract ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection { get; }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Gets the "Available" permission for Edit/Clear Status Types
    ///   and the "Other" permission for Edit/Clear Status Types
    /// </summary>
    /// <param name="statusId">The id of the status we want to check.</param>
    /// <returns>If the current employee has Available permission and/or Other permission.</returns>
    protected (bool Available, bool Other) GetStatusPermissions(int statusId)
    {
        if (mPermissions == null)
        {
            // Before permissions are loaded, every status counts as neither Available nor Other,
            // so no type is offered.
            return (false, false);
        }

        // Permissions are a flat array; "Available" flags for status types start at index 1024,
        // one per status id, so status id 1 maps to index 1024 and status id 5 to 1028. Ids start
        // at 1, hence the minus one.
        var available = mPermissions[1024
                                     + statusId - 1];
        // "Other" flags use a second block starting at 1152, so status id 5 maps to index 1156. An
        // id of 0 or below, or one past the end of the array, throws.
        var other     = mPermissions[1152
                                     + statusId - 1];

        return (available, other);
    }

    /// <summary>
    /// Gets the status permission
    /// </summary>
    /// <param name="statusId">The id of the status we want to check.</param>
    /// <returns>true if the user has permission to edit or clear the status type.</returns>
    protected virtual bool GetStatusPermission(int statusId)
    {
        var result = GetStatusPermissions(statusId);
        // Either permission is enough to offer the type for editing or clearing.
        return result is {Available: true} or {Other: true};
    }

    /// <summary>
    /// Creates the available status types collection view
    /// </summary>
    protected void CreateAvailableStatusTypesCollectionView()
    {
        // initialize the collection
        mAvailableStatusTypesCollection.ClearAndAddRange(
            mStatusTypes.Where(st => IsStatusTypeSupported(st)
                                  && !st.Protected
                                  && GetStatusPermission(st.Id))
                        .Select(st => new ScreenObjectSelectorDisplay(st, OnStatusTypeSelected, mInfo, ToBrush(st.Background)))
                        .ToList());

        // refresh to get correct visibility
        RefreshAvailableStatusTypes();

        // create a collection view source for filtering tools
        ThreadHelper
            .LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // The view source is built on the UI thread because a WPF CollectionViewSource and
                // its view belong to the thread that created it.
                mAvailableStatusTypesSource = new CollectionViewSource
                {
                                                  Source = mAvailableStatusTypesCollection,
                                              };

                AvailableStatusTypesCollectionView = mAvailableStatusTypesSource.View;
                // Sorting is by the property path inside ScreenObject, so renaming DisplayName
                // would silently drop the sort.
                AvailableStatusTypesCollectionView?
                   .SortDescriptions
                   .Add(new SortDescription("ScreenObject.DisplayName", ListSortDirection.Ascending));
            });
    }

    /// <summary>
    /// Determines if status type is supported
    /// </summary>
    /// <param name="statusType">The status type</param>
    /// <returns>true if supported</returns>
    protected virtual bool IsStatusTypeSupported(WcfStatusType statusType)
    {
        // The base class accepts every type; derived classes narrow the list by overriding this.
        return true;
    }

    /// <summary>
    /// Refreshes the available status types collection
    /// </summary>
    protected void RefreshAvailableStatusTypes()
    {
        // determine visibility
        if (ToolStatusesCollection != null)
        {
            // A type is shown only while the tool has an active status of that type. Types with no
            // active status stay in the collection but are hidden.
            foreach (var ast in mAvailableStatusTypesCollection)
            {
                // set this as visible if there is an active status for this type
                ast.IsVisible = ToolStatusesCollection.Any(s => s.IsActive
                                                             && s.ToolStatus.StatusID == ast.ScreenObject.Id);
            }

            // This counts all statuses in the collection, including inactive ones, not just active
            // ones.
            NoActiveStatuses = ToolStatusesCollection.Count == 0;
        }

        // determine if there are no types
        NoAvailableTypes = mAvailableStatusTypesCollection.Count == 0;
        // The view may still be null on the first call, which runs before the view has been
        // created.
        AvailableStatusTypesCollectionView?.RefreshOnUIThread(true);
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Whether or not there are no available types
    /// </summary>
    public bool NoAvailableTypes
    {
        get => mNoAvailableTypes;
        set
        {
            mNoAvailableTypes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Whether or not there are no active statuses
    /// </summary>
    public bool NoActiveStatuses
    {
        get => mNoActiveStatuses;
        set
        {
            mNoActiveStatuses = value;
            OnPropertyChanged();
        }
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Creates the tool statuses collection view source
    /// </summary>
    protected void CreateToolStatusesCollectionViewSource()
    {
        // initialize collection-view-source
        ThreadHelper
            .LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // When there is no statuses collection yet, an empty source still gives the view a
                // non-null sort target.
                if (ToolStatusesCollection == null)
                {
                    mToolStatusesCollectionViewSource = new CollectionViewSource();
                }
                else
                {
                    mToolStatusesCollectionViewSource = new CollectionViewSource
                    {
                                                          Source = ToolStatusesCollection,
                                                      };
                }

                ToolStatusesCollectionView = mToolStatusesCollectionViewSource.View;
                ToolStatusesCollectionView?
                   .SortDescriptions
                   .Add(new SortDescription("ToolStatus.DateApplied", ListSortDirection.Ascending));
            });

        // This runs after the view is built so that the clear flags use the current employee. It
        // is skipped when there is no statuses collection.
        ToolStatusesCollection?.RefreshCanClear(mPermissions, mInfo.CurrentEmployee?.Id);
    }

    /// <summary>
    /// Called when a status is selected
    /// </summary>
    /// <param name="screenObjectDisplay">THhe screen object</param>
    protected abstract void OnStatusTypeSelected(IScreenObject screenObjectDisplay);

    /// <summary>
    /// The main info class, under the name the derived view models use.
    /// </summary>
    protected IDisplayManagerInfo Info => mInfo;

    /// <summary>
    /// A status type keeps its colour as a text code such as "#FF8000"; null or an unreadable
    /// code gives no brush (the button's default background).
    /// </summary>
    private static System.Windows.Media.Brush ToBrush(string colorCode)
    {
        if (string.IsNullOrWhiteSpace(colorCode))
        {
            return null;
        }
        try
        {
            return (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(colorCode);
        }
        catch (System.FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// Refreshes the tool statuses collection
    /// </summary>
    private void RefreshToolStatuses()
    {
        // Clear permissions are recomputed before the view refresh, so an employee change takes
        // effect in the displayed rows.
        ToolStatusesCollection?.RefreshCanClear(mPermissions, mInfo.CurrentEmployee?.Id);
        ToolStatusesCollectionView?.RefreshOnUIThread(true);
    }
    #endregion
}
