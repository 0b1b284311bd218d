/*
 * Hosts the dashboard. It offers the widget types the current GUI kind supports, loads the
 * effective customized widgets into CustomWidgets, and refreshes all of them through a throttler
 * when tool, employee, location or status updates arrive. Refreshes run only while the tab is
 * selected and no edit is pending, and all widgets share one IssuedToolTempDb action. Editing
 * starts from a hot link, which picks a personal or global target and sets IsChanged; the commands
 * then add, delete, clear or save widgets. Saving validates the layout and sends it to the service
 * as a customization.
 */
#region using

using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ServiceInterface;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Input;

#endregion

namespace ToolControlGUI.Dashboard
{
    public class WidgetManagerVM : NotifyPropertyChangedBase, IAdminTabItem
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly int? mCurrentLocationIdOverride;
        private bool mIsChanged;
        /// <summary>
        /// Id of the customization being edited, written into the update on save; taken from the
        /// hot link and set back to -1 after each save.
        /// </summary>
        private int mCurrentEditingId;
        /// <summary>
        /// True saves a personal customization for the current employee with no location; false
        /// saves a global one at the root location with no employee.
        /// </summary>
        private bool mEditingForCurrentEmployee;
        private bool mIsSelected;
        private string mEditMessage;
        
        public WidgetManagerVM(
            IDisplayManagerInfo info,
            DashboardWidgetFactory widgetFactory,
            int? currentLocationOverrideId = null)
        {
            this.mInfo = info;
            this.mWidgetFactory = widgetFactory;
            // When set, this id replaces the current location id for refreshes and for building
            // widgets.
            this.mCurrentLocationIdOverride = currentLocationOverrideId;

            // Populate AvailableWidgetTypes
            IsPortraitMode = info.GuiType.DisplayIsPortraitMode();
            // Device GUIs list only device-supported widget types, all other GUIs only
            // admin-supported ones.
            var isDevice = info.GuiType.IsDevice();
            TypeConverter enumConverter = TypeDescriptor.GetConverter(typeof(DashboardWidgetTypes));
            foreach (DashboardWidgetTypes dashboardWidget in Enum.GetValues(typeof(DashboardWidgetTypes)).Cast<DashboardWidgetTypes>())
            {
                if ((isDevice && dashboardWidget.IsDeviceSupported()) ||
                    (!isDevice && dashboardWidget.IsAdminSupported()))
                {
                    // The id is the enum's integer value, which NewWidgetCommand casts back; the
                    // name comes from the enum's type converter in the current UI culture.
                    this.AvailableWidgetTypes.Add(new NameId(
                        (int)dashboardWidget,
                        enumConverter.ConvertToString(null, CultureInfo.CurrentUICulture, dashboardWidget)));
                }
            }

            // Initialize Commands
            SaveCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.SAVE_BUTTON_DASHBOARD_WM)
            {
                ExecuteDelegate = x => SaveCommandExecute(),
                CanExecuteDelegate = x => CanExecuteEdits()
            };
            // All four commands, SaveCommand included, are enabled only while IsChanged is true,
            // which ExecuteHotLink sets.
            ClearCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.CLEAR_BUTTON_DASHBOARD_WM)
            {
                ExecuteDelegate = x => ClearCommandExecute(),
                CanExecuteDelegate = x => CanExecuteEdits()
            };
            // The command parameter must be a boxed int holding a DashboardWidgetTypes value, such
            // as an AvailableWidgetTypes id.
            NewWidgetCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.BUTTON_NEW_WIDGET_DASHBOARD_WM)
            {
                ExecuteDelegate = x => NewWidgetCommandExecute((int)x),
                CanExecuteDelegate = x => CanExecuteEdits()
            };
            DeleteWidgetCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory, ConditionLocations.BUTTON_DELETE_WIDGET_DASHBOARD_WM)
            {
                ExecuteDelegate = x => DeleteWidgetCommandExecute(x),
                CanExecuteDelegate = x => CanExecuteEdits()
            };

            CustomWidgets = new ObservableCollectionRange<CustomDashboardWidget>();

            // register to receive events
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdated, ThreadOption.BackgroundThread, true);
            // Together with the ToolUpdateEvent subscription above, these handlers run on a
            // background thread; all but the customization one only ask the throttler for a
            // refresh, and Dispose removes each of them.
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Subscribe(OnEmployeeUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Subscribe(OnStatusTypeUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<CustomizationsRefreshedEvent>().Subscribe(OnCustomizationsRefreshed, ThreadOption.BackgroundThread, true);

            // Loads the effective dashboard widgets
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => LoadWidgets());

            // Device GUIs use the service's coerced refresh delay in seconds, others a fixed 3
            // seconds; the throttler takes milliseconds, so 3 becomes 3000.
            var refreshDelay = info.GuiType == GuiTypes.Device
                ? ServicePreferences.CoerceDashboardRefreshDelaySeconds(mInfo.ServiceInfo.DashboardRefreshDelaySeconds)
                : 3;
            mRefreshThrottler = new Throttler(() => Refresh(), refreshDelay * 1000);
        }

        private void OnCustomizationsRefreshed(object a)
        {
            // Reloading replaces CustomWidgets with the effective widgets, so widgets added or
            // deleted but not yet saved are replaced too.
            Log.Write("Customizations refreshed ... reloading widgets");
            LoadWidgets();
        }

        /// <summary>
        /// Loads the given widgets instead of the effective ones from the customizations when they are provided.
        /// </summary>
        /// <param name="customWidgets">Widgets to load; null loads the effective dashboard widgets.</param>
        private void LoadWidgets(List<CustomDashboardWidget> customWidgets = null)
        {
            // Null means the effective widgets for this GUI type; an empty list leaves
            // CustomWidgets empty.
            if (customWidgets == null)
            {
                customWidgets = mInfo.CustomizationOptions.GetEffectiveDisplayDashboardWidgets(mInfo.GuiType);
            }
            var logger = new StringBuilder();
            var viewModels = new List<CustomDashboardWidget>();
            foreach (var widget in customWidgets)
            {
                logger.AppendLine(widget.LogInfo());
                // Each stored wrapper is turned into a displayable one carrying its widget view
                // model, built with the location override.
                viewModels.Add(widget.BuildWidgetForDisplay(mCurrentLocationIdOverride, mWidgetFactory));
            }

            // The collection is replaced in one call rather than item by item, and the log gets
            // one line per widget.
            CustomWidgets.ClearAndAddRange(viewModels);
            Log.Write(logger.ToString());
            // A refresh is requested so the newly built widgets get their data.
            mRefreshThrottler.RequestAction(true);
        }
        /// <summary>
        /// This and the other update handlers ignore their argument and only request a refresh
        /// through the throttler, whichever item changed.
        /// </summary>
        private void OnStatusTypeUpdated(int obj)
        {
            mRefreshThrottler.RequestAction(false);
        }
        /// <summary>
        /// The throttler is disposed first, then the eight subscriptions made in the constructor
        /// are removed, and last each widget in CustomWidgets is disposed.
        /// </summary>
        public void Dispose()
        {
            mRefreshThrottler?.Dispose();
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdated);
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdated);
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdated);
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Unsubscribe(OnEmployeeUpdated);
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Unsubscribe(OnStatusTypeUpdated);
            mInfo.EventManager.GetEvent<CustomizationsRefreshedEvent>().Unsubscribe(OnCustomizationsRefreshed);
            foreach (var customWidget in CustomWidgets)
            {
                customWidget.Widget?.Dispose();
            }
        }

        private void OnLocationUpdated(int obj)
        {
            mRefreshThrottler.RequestAction(false);
        }

        private void OnEmployeeUpdated(int obj)
        {
            mRefreshThrottler.RequestAction(false);
        }

        private void OnCurrentLocationUpdated(WcfLocation obj)
        {
            mRefreshThrottler.RequestAction(false);
        }

        private void OnCurrentEmployeeUpdated(WcfEmployee obj)
        {
            mRefreshThrottler.RequestAction(false);
        }

        private void OnToolUpdated(List<int> obj)
        {
            mRefreshThrottler.RequestAction(false);
        }

        private void OnMasterToolUpdated((List<int> toolIds, List<int> employeeIds) tuple)
        {
            mRefreshThrottler.RequestAction(false);
        }
        /// <summary>
        /// Runs inside the error handler, so failures are reported under the
        /// CANNOT_REFRESH_DASHBOARD location.
        /// </summary>
        private void Refresh()
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                // Skipped while the tab is hidden or an edit is pending, so a layout being edited
                // is not refreshed; selecting the tab requests a new refresh.
                if (!IsSelected || IsChanged)
                {
                    return;
                }
                // Don't do anything if there is no logged in employee or location // Also, when admin startup, this can be null for a few seconds 
                if ((mInfo.GuiType == GuiTypes.Device && (mInfo.CurrentEmployee?.Id ?? -1) == -1) || mInfo.CurrentLocation == null)
                {
                    // On devices an employee id of -1 counts as nobody logged in.
                    return;
                }
                var watch = new Stopwatch();
                watch.Start();
                // One action against the temp data for the override or current location serves
                // every widget, each refreshing from the same connection in collection order.
                IssuedToolTempDb.ExecuteAction(
                    mInfo.DbConnectionString,
                    mCurrentLocationIdOverride ?? mInfo.CurrentLocation.Id,
                    (dbConnection, issuedToolTempDb) =>
                    {
                        foreach (var customWidget in CustomWidgets)
                        {
                            customWidget.Widget.Refresh(dbConnection, issuedToolTempDb);
                        }
                    });
                watch.Stop();

                Log.Write($"Refresh took {watch.ElapsedMilliseconds} msecs");
            }, ConditionLocations.CANNOT_REFRESH_DASHBOARD);
        }
        private bool CanExecuteEdits() { return IsChanged; }
        /// <summary>
        /// Returns true only when SaveCommandExecute completes; any other handler result, including
        /// null, becomes false.
        /// </summary>
        public bool SaveChanges()
        {
            return ExceptionHelper.ExceptionDisplayHandler<bool?>(ConditionLocations.SAVE_BUTTON_DASHBOARD_WM, this.mInfo, () =>
            {
                SaveCommandExecute();
                return true;
            }) == true;
        }
        /// <summary>
        /// The callback is ignored and the save happens at once through SaveChanges.
        /// </summary>
        public bool SaveChanges(Action delaySuccessCallback)
        {
            return SaveChanges();
        }
        public void ClearChanges()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CLEAR_BUTTON_DASHBOARD_WM, this.mInfo, () =>
            {
                ClearCommandExecute();
            });
        }
        /// <summary>
        /// Discards edits by reloading the effective widgets, which also disables the edit
        /// commands.
        /// </summary>
        private void ClearCommandExecute()
        {
            LoadWidgets();
            IsChanged = false;
        }
        private void SaveCommandExecute()
        {
            // The layout is checked against the size rules of this GUI's dashboard customization
            // type before anything is sent; any validation error is thrown and nothing is saved.
            var customizationType = mInfo.GuiType.GetDashBoardCustomizationType();
            var model = CustomWidgets.ToList();
            var errors = CustomDashboardWidget.Validate(model, customizationType);
            if (errors.Count > 0)
            {
                throw new ToolControlValidationException(ConditionLocations.SAVE_BUTTON_DASHBOARD_WM, errors);
            }

            // Personal saves carry the current employee id, which must be set, and no location;
            // global saves carry no employee and the root location. IsSetDefault is set to true.
            var update = new WcfCustomizationUpdate
            {
                Customization = new WcfCustomization(
                    mCurrentEditingId,
                    mEditingForCurrentEmployee ? GUIStrings.Personal : GUIStrings.Global,
                    customizationType,
                    mEditingForCurrentEmployee ? mInfo.CurrentEmployee.Id : (int?)null,
                    CustomizationManager.SerializeCustomDashboard(model)),
                Delete = false,
                EmployeeId = mEditingForCurrentEmployee ? mInfo.CurrentEmployee.Id : (int?)null,
                LocationId = mEditingForCurrentEmployee ? (int?)null : ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID,
                IsSetDefault = true
            };
            new CustomizationGuiUpdater(update).SendUpdateToService(mInfo);

            // After sending, editing ends: the commands are disabled and the customization id
            // returns to -1.
            IsChanged = false;
            mCurrentEditingId = -1;
            mInfo.EventManager.GetEvent<CustomizationUpdateEvent>().Publish(-1);
        }

        private void NewWidgetCommandExecute(int x)
        {
            var type = (DashboardWidgetTypes)x;
            var customizationType = mInfo.GuiType.GetDashBoardCustomizationType();
            // The limit is the grid's cell count; for example a height of 4 and width of 4 allow
            // 16 widgets, and with 16 present another add throws a MaxLength validation error.
            var maxWidgets = CustomDashboardWidget.MaxDashboardHeight(customizationType) * CustomDashboardWidget.MaxDashboardWidth(customizationType);
            if (this.CustomWidgets.Count >= maxWidgets)
            {
                throw new ToolControlValidationException(ConditionLocations.BUTTON_NEW_WIDGET_DASHBOARD_WM, new List<ValidationError>
                {
                    new ValidationError(-1, ValidationErrorTypes.MaxLength, FieldTypes.Unknown, maxWidgets.ToString())
                });
            }

            // The new wrapper starts with fixed constructor values; its ConfigId is filled in
            // later when the type needs configuration.
            var widgetWrapper = new CustomDashboardWidget(type, 0, 0, 2, 2, 0);
            // Types needing configuration build a temporary inner widget and open its
            // configuration; the wrapper is added only from the completion callback.
            if (DashboardWidgetFactory.NewWidgetRequiresConfiguration(type))
            {
                var newWidget = mWidgetFactory.MakeCustomWidget(type, mCurrentLocationIdOverride, 0);
                newWidget.LaunchConfiguration(mEditingForCurrentEmployee, success => OnNewWidgetCompleted(widgetWrapper, newWidget, success));
            }
            else
            {
                // Other types are added and a refresh is requested at once.
                this.CustomWidgets.Add(widgetWrapper.BuildWidgetForDisplay(mCurrentLocationIdOverride, mWidgetFactory));
                mRefreshThrottler.RequestAction(true);
            }
        }

        private void OnNewWidgetCompleted(CustomDashboardWidget customWidgetWrapper, AbstractDashboardWidget innerWidget, bool success)
        {
            // Cancelled or failed configuration adds nothing; on success the configured id is
            // copied so the displayed widget is built with that configuration.
            if (customWidgetWrapper != null && innerWidget != null && success)
            {
                customWidgetWrapper.ConfigId = innerWidget.ConfigId;
                this.CustomWidgets.Add(customWidgetWrapper.BuildWidgetForDisplay(mCurrentLocationIdOverride, mWidgetFactory));
                mRefreshThrottler.RequestAction(true);
            }
        }

        private void DeleteWidgetCommandExecute(object item)
        {
            var widget = item as CustomDashboardWidget;
            // Parameters that are not a CustomDashboardWidget are ignored; a removed widget's view
            // model is disposed after removal.
            if (widget != null)
            {
                CustomWidgets.Remove(widget);
                widget.Widget.Dispose();
            }
        }

        public List<NameId> AvailableWidgetTypes { get; } = new List<NameId>();

        public bool IsChanged
        {
            get { return mIsChanged; }
            set { mIsChanged = value; OnPropertyChanged(nameof(IsChanged)); }
        }
        public bool IsChangedWithInfo(out string changeType)
        {
            // No change type is reported; changeType is always null.
            changeType = null;
            return this.IsChanged;
        }

        public bool IsFiltered { get; }

        public void ClearFilters()
        {
        }

        public void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            // The hot link must be a DashboardHotLinkNavigationInfo, since its flag is read
            // without a null check.
            mEditingForCurrentEmployee = (hotLink as DashboardHotLinkNavigationInfo).EditingForCurrentEmployee;
            mCurrentEditingId = hotLink.Id;
            // An id of -1 means no specific customization, so the current personal or global
            // target is loaded instead.
            if (hotLink.Id != -1) // Hotlink to a specific customization
            {
                var customization = new DbSyncer(mInfo).StreamCustomizations(customId: hotLink.Id).FirstOrDefault();
                LoadWidgets(mInfo.CustomizationOptions.GetCustomizedDashboard(customization));
            }
            else // Editing for the current target, either the current employee or all
            {
                LoadWidgets(mInfo.CustomizationOptions.GetDashboardCustomizationTarget(mInfo.GuiType, mEditingForCurrentEmployee));
            }
            EditMessage = (mEditingForCurrentEmployee ?
                $"{GUIStrings.Editing}: {GUIStrings.Personal} {GUIStrings.Custom}" :
                $"{GUIStrings.Editing}: {GUIStrings.Global} {GUIStrings.Custom}");
            // Marking the view changed enables the edit commands and pauses refreshes until save
            // or clear.
            IsChanged = true;
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                // Only a change to true requests a refresh, on a background task; this setter
                // raises no property change.
                if (mIsSelected != value)
                {
                    mIsSelected = value;
                    if (value)
                    {
                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => mRefreshThrottler.RequestAction(true));
                    }
                }
            }
        }
        public string EditMessage
        {
            get { return mEditMessage; }
            set { mEditMessage = value; OnPropertyChanged(nameof(EditMessage)); }
        }

        public ObservableCollectionRange<CustomDashboardWidget> CustomWidgets { get; private set; }

        public bool IsPortraitMode { get; }
        public ICommand SaveCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand NewWidgetCommand { get; }
        public ICommand DeleteWidgetCommand { get; }

        private readonly DashboardWidgetFactory mWidgetFactory;
        private readonly Common.Throttler mRefreshThrottler;
    }
}
