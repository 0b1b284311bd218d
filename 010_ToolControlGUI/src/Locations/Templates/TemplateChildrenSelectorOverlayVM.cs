/*
 * Lets the user move a template's child generics between a selected list and an available list,
 * create new generics, and return the final selection. Both lists are filtered, sorted views over
 * one Children collection, so flipping IsSelected on an item moves it between them once the views
 * are refreshed. Filter text for the available list takes effect only when a one-second one-shot
 * timer expires. LocationGenericUpdateEvent notifications add unlisted generics or drop
 * deactivated ones. Finish passes the selected items to the callback and cancel passes null, and
 * each then calls OnFinished; Dispose stops the timer and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common.EventAggregator.Events;
using Common.Timers;
using Database;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlGUI.AdminClient;

using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlOperations;

using ToolControlSystem.Wcf;


namespace ToolControlGUI.Locations.Templates
{
    public class TemplateChildrenSelectorOverlayVM : AbstractOverlayVM
    {
        #region Fields

        /// <summary>
        /// Receives the selected items on finish, or null on cancel.
        /// </summary>
        private readonly Action<IList<GenericForTemplateDisplay>> mCallback;
        /// <summary>
        /// Started by each filter text change; when it expires, both views refresh. It is set to
        /// null in Dispose.
        /// </summary>
        private OneShotTimer mFilterDelayTimer;

        private string mNewChildName;

        /// <summary>
        /// Two view sources share the same Children collection so that each view can have its own
        /// filter and sort.
        /// </summary>
        private CollectionViewSource mSelectedChildren;
        private CollectionViewSource mAvailableChildren;
        /// <summary>
        /// Applies only to the available view. Blank or whitespace text lets every unselected item
        /// through.
        /// </summary>
        private string mFilterTextAvailable;

        public ICollectionView SelectedChildrenView { get; private set; }
        public ICollectionView AvailableChildrenView { get; private set; }

        #endregion

        #region Data Members

        /// <summary>
        /// Backing list for both views. It is built on the UI thread and later changed by the
        /// update event handler.
        /// </summary>
        public ObservableCollectionRange<GenericForTemplateDisplay> Children { get; set; }

        public string NewChildName
        {
            get => mNewChildName;
            set
            {
                mNewChildName = value;
                OnPropertyChanged(nameof(NewChildName));
            }
        }

        #endregion

        #region Constructors

        public TemplateChildrenSelectorOverlayVM(int templateId, string templateName, IDisplayManagerInfo info, Action<IList<GenericForTemplateDisplay>> callback)
            : base(info)
        {
            mCallback = callback;

            mFilterDelayTimer = new OneShotTimer(OnFilterDelayTimerExpired, 1000);

            TemplateName = templateName;

            ToggleIsSelectedListCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LOC_C_TEMPLATE_TYPE_SELECTOR_TOGGLE_LIST,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => { return true; },
                ExecuteDelegate = x => { ToggleIsSelectedListCommandExecute(x); },
            };
            ToggleIsSelectedCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LOC_C_TEMPLATE_TYPE_SELECTOR_TOGGLE,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => { return true; },
                ExecuteDelegate = x => { ToggleIsSelectedCommandExecute(x); },
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LOC_C_TEMPLATE_TYPE_SELECTOR_CANCEL,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => { return true; },
                ExecuteDelegate = x => { CancelCommandExecute(); },
            };
            FinishCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LOC_C_TEMPLATE_TYPE_SELECTOR_FINISH,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => { return true; },
                ExecuteDelegate = x => { FinishCommandExecute(); },
            };
            // Create new is enabled only while NewChildName has non-whitespace text.
            CreateNewCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LOC_C_TEMPLATE_TYPE_SELECTOR_CREATE_NEW,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => { return !string.IsNullOrWhiteSpace(NewChildName); },
                ExecuteDelegate = x => { CreateNewCommandExecute(); },
            };

            // The subscription is made before the initial load, the handler runs on a background
            // thread, and Dispose removes it.
            Info.EventManager.GetEvent<LocationGenericUpdateEvent>().Subscribe(OnLocationGenericUpdatedEvent, ThreadOption.BackgroundThread, true);

            List<GenericForTemplateDisplay> items;
            DbConnection dbConnection;
            using (dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                var locationGenericDb = new LocationGenericDb(dbConnection, false);
                // The list is loaded on the calling thread, and the connection is closed before
                // the UI-thread work below runs.
                items = locationGenericDb.GetDisplaySelectableListForTemplateId(templateId);
            }

            // The collection and its CollectionViewSources are created on the UI thread, because
            // WPF views belong to the dispatcher thread that created them.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Children = new ObservableCollectionRange<GenericForTemplateDisplay>(items);

                mSelectedChildren = new CollectionViewSource
                {
                    Source = Children,
                };

                SelectedChildrenView = mSelectedChildren.View;
                SelectedChildrenView.Filter = SelectedChildrenViewFilter;
                // Both views sort by DisplayName ascending.
                SelectedChildrenView.SortDescriptions.Add(new SortDescription(nameof(GenericForTemplateDisplay.DisplayName), ListSortDirection.Ascending));

                mAvailableChildren = new CollectionViewSource
                {
                    Source = Children,
                };

                AvailableChildrenView = mAvailableChildren.View;
                AvailableChildrenView.Filter = AvailableChildrenViewFilter;
                AvailableChildrenView.SortDescriptions.Add(new SortDescription(nameof(GenericForTemplateDisplay.DisplayName), ListSortDirection.Ascending));
            });

            // This refresh applies both filters once the views exist.
            RefreshCollections();
        }

        #endregion

        #region Filtering

        public string TemplateName { get; }

        public void Dispose()
        {
            // The null-conditional call makes a second Dispose harmless, since the field is
            // cleared right after.
            mFilterDelayTimer?.Dispose();
            mFilterDelayTimer = null;

            Info.EventManager.GetEvent<LocationGenericUpdateEvent>().Unsubscribe(OnLocationGenericUpdatedEvent);
        }

        private void OnFilterDelayTimerExpired()
        {
            RefreshCollections();
        }

        private void RefreshCollections()
        {
            // Both views are refreshed because a change to IsSelected moves an item out of one and
            // into the other, and a view re-runs its filter only when refreshed.
            BaseThreadHelper.RefreshOnUIThread(SelectedChildrenView, true);
            BaseThreadHelper.RefreshOnUIThread(AvailableChildrenView, true);
        }

        #endregion

        /// <summary>
        /// Reloads the changed generic by id and reconciles Children. If it is deactivated and
        /// already listed, it is removed. If it is found but not listed, it is added. A listed
        /// generic that is still active stays as it is, and a generic that is not found changes
        /// nothing.
        /// </summary>
        private void OnLocationGenericUpdatedEvent(int id)
        {
            DbConnection dbConnection;
            WcfLocationGeneric updated;
            using (dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();

                var locationGenericDb = new LocationGenericDb(dbConnection, false);
                updated = locationGenericDb.GetById(id);
            }

            GenericForTemplateDisplay child = Children.FirstOrDefault(c => c.Id == id);
            if (updated != null && updated.Deactivated && child != null)
            {
                Children.Remove(child);
            }
            if (child == null && updated != null)
            {
                // The refresh below places the new entry in a view according to its IsSelected
                // flag.
                Children.Add(new GenericForTemplateDisplay(updated.Id, updated.Name, false, false, null));
            }
            RefreshCollections();
        }

        /// <summary>
        /// The selected view shows every item with IsSelected set and ignores the filter text.
        /// </summary>
        private bool SelectedChildrenViewFilter(object item)
        {
            if (item is GenericForTemplateDisplay child
             && child.IsSelected)
            {
                return true;
            }

            return false;
        }

        private bool AvailableChildrenViewFilter(object item)
        {
            // An unselected item appears only when the filter text is blank or occurs in
            // DisplayName, ignoring case. For example, "bay" keeps "Bay 2" and drops "Dock".
            if (item is GenericForTemplateDisplay child
             && !child.IsSelected)
            {
                // Right now, we only filter available.
                if (!string.IsNullOrWhiteSpace(mFilterTextAvailable)
                 && child.DisplayName.IndexOf(mFilterTextAvailable, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
                return true;
            }

            return false;
        }


        #region Commands

        public ICommand ToggleIsSelectedCommand { get; }
        public ICommand ToggleIsSelectedListCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand FinishCommand { get; }
        public ICommand CreateNewCommand { get; }
        public ICommand DeactivateCommand { get; }

        public string FilterTextAvailable
        {
            get => mFilterTextAvailable;
            set
            {
                mFilterTextAvailable = value;
                OnPropertyChanged(nameof(FilterTextAvailable));
                // A filter change starts the delay timer instead of refreshing at once.
                FilterTextChanged();
            }
        }

        protected virtual void FilterTextChanged()
        {
            mFilterDelayTimer.Start();
        }

        /// <summary>
        /// Flips IsSelected on each item in the passed list, such as a multi-selection from a list
        /// view, so one call can move items in both directions. A null list does nothing.
        /// </summary>
        private void ToggleIsSelectedListCommandExecute(object itemList)
        {
            IEnumerable<GenericForTemplateDisplay> children = ((System.Collections.IList)itemList)?.Cast<GenericForTemplateDisplay>();

            if (children != null)
            {
                foreach (GenericForTemplateDisplay child in children)
                {
                    child.IsSelected = !child.IsSelected;
                }

                RefreshCollections();
            }
        }

        private void ToggleIsSelectedCommandExecute(object item)
        {
            // The cast throws for any other type. A null item skips the toggle.
            GenericForTemplateDisplay child = (GenericForTemplateDisplay)item;

            if (child != null)
            {
                child.IsSelected = !child.IsSelected;

                RefreshCollections();
            }
        }

        /// <summary>
        /// The id stays -1 unless a deactivated generic already has this name, in which case its id
        /// is used. For example, if "Bay" exists deactivated with id 7, the update carries id 7. An
        /// active generic with the same name still gives -1.
        /// </summary>
        private void CreateNewCommandExecute()
        {
            int createId = -1;
            DbConnection dbConnection;
            using (dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();

                var locationGenericDb = new LocationGenericDb(dbConnection, false);
                int foundId = locationGenericDb.GetIdByName(NewChildName);
                if (foundId != -1
                 && locationGenericDb.GetById(foundId).Deactivated)
                {
                    createId = foundId;
                }
            }

            LocationGenericGuiUpdater updater = new LocationGenericGuiUpdater(new WcfLocationGeneric(createId, NewChildName,
                LocationGenericTypes.LocationTemplate));
            // Validation comes before the send. Children is not changed here, so a new entry can
            // appear only through OnLocationGenericUpdatedEvent.
            updater.ValidateUpdate(Info);
            updater.SendUpdateToService(Info);

            // Clearing the name also disables CreateNewCommand until new text is entered.
            NewChildName = string.Empty;
        }

        private void CancelCommandExecute()
        {
            mCallback?.Invoke(null);

            OnFinished();
        }

        private void FinishCommandExecute()
        {
            // Only items with IsSelected set are returned, whatever the filter text hides.
            List<GenericForTemplateDisplay> selected = Children.Where(c => c.IsSelected).ToList();
            mCallback?.Invoke(selected);

            OnFinished();
        }

        #endregion
    }
}
