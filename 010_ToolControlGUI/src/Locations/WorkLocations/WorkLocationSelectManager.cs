/*
 * Walks an employee through choosing where work will be done, starting as soon as the constructor
 * runs. LaunchSelectWorkLocation reads the applied config for the device location and then does
 * one of three things: shows the work-location selector, asks for a work order, or finishes. Each
 * screen calls back into a handler here that starts the next step. A picked location with a
 * template leads to the secondary generic picker, and work-order entry follows when it is enabled.
 * Choices collect in the mutable fields and reach the callback in one call from Complete, while
 * Cancel sends all nulls; blank answers step back to an earlier screen.
 */
using System;
using System.Data.Common;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Locations.Templates;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationSelectManager
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly bool mSpeakPromptText;

        private readonly WcfEmployee mEmployee;

        /// <summary>
        /// Receives employee, parent location id, work location, generic location and work order,
        /// in that order; Cancel invokes it with every argument null.
        /// </summary>
        private readonly Action<WcfEmployee, int?, WcfLocation, WcfLocationGeneric, string> mCallback;

        private readonly int mDeviceLocationId;
        private WcfLocation mWorkLocation;
        private int mInitialLocationId;
        /// <summary>
        /// Starts equal to mInitialLocationId and is replaced by the picked location's parent;
        /// LaunchSelectWorkLocation treats any difference between the two as a repeat pass.
        /// </summary>
        private int? mWorkLocationParentId;
        private WcfLocationGeneric mLocationGeneric;
        private string mWorkOrder;

        private readonly int mInactivityTimeoutSecs;

        private readonly bool mSkipDeviceBypass;

        private WorkOrderUiOptions mWorkOrderUiOption;

        /// <summary>
        /// Both parent fields start at initialLocation, so the first pass of
        /// LaunchSelectWorkLocation takes the per-option switch. Because the flow begins inside the
        /// constructor, the callback can already have run before the constructor returns when no
        /// screen is needed.
        /// </summary>
        public WorkLocationSelectManager(IDisplayManagerInfo info, int deviceLocationId, WcfEmployee employee, int initialLocation, Action<WcfEmployee, int?, WcfLocation, WcfLocationGeneric, string> callback,
            bool speakPromptText = false, int inactivityTimeoutSecs = 0, bool skipDeviceBypass = false)
        {
            mInfo = info;
            mEmployee = employee;
            mCallback = callback;
            mSpeakPromptText = speakPromptText;
            mInitialLocationId = initialLocation;
            mWorkLocationParentId = initialLocation;
            mDeviceLocationId = deviceLocationId;

            mInactivityTimeoutSecs = inactivityTimeoutSecs;

            mSkipDeviceBypass = skipDeviceBypass;

            LaunchSelectWorkLocation();
        }

        private WcfConfigGetter mConfigGetter;

        /// <summary>
        /// Keeps one getter across the short-lived connections that each step opens, pointing it at
        /// the current connection on every call after the first.
        /// </summary>
        private WcfConfigGetter ConfigGetter(DbConnection dbConnection)
        {
            if (mConfigGetter == null)
            {
                mConfigGetter = new WcfConfigGetter(dbConnection);
            }
            else
            {
                mConfigGetter.RefreshDbConnection(dbConnection);
            }
            return mConfigGetter;
        }

        /// <summary>
        /// Clears the chosen work location, then decides from config whether to prompt; the config
        /// and tree checks share one connection that is closed before any screen opens.
        /// </summary>
        private void LaunchSelectWorkLocation()
        {
            mWorkLocation = null;
            var workOrderEntryEnabled = false;
            var promptExpected = false;
            var selectableWorkLocationsExist = true;
            WorkLocationPromptOptions workLocationPromptOptions = 0;

            using (var sqlConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                sqlConnection.Open();

                var locTreeDb = new LocationTreeDb(sqlConnection);

                var config = ConfigGetter(sqlConnection).GetAppliedConfigForLocationId(mDeviceLocationId);

                // A null config falls back to option 0. The NeverPrompt check and the switch
                // below use that fallback value.
                workLocationPromptOptions = config?.WorkLocationPromptOptions ?? (WorkLocationPromptOptions)0;
                workOrderEntryEnabled = config?.WorkOrderEntryEnabled == true;

                if (workLocationPromptOptions.NeverPrompt())
                {
                    promptExpected = false;
                }
                else if (mInitialLocationId != mWorkLocationParentId)
                {
                    // On a repeat pass the prompt depends only on ValidWorkLocationCheck, whatever
                    // the option, and selectableWorkLocationsExist stays true.
                    promptExpected = locTreeDb.ValidWorkLocationCheck(mEmployee.Id);
                }
                else
                {
                    // Both WhenAssigned options prompt only when the employee has valid work
                    // locations, in the whole tree or local to the initial location; the Always
                    // options prompt even without any, unless work-order entry is enabled.
                    switch (workLocationPromptOptions)
                    {
                        case WorkLocationPromptOptions.WhenAssigned: promptExpected = selectableWorkLocationsExist = locTreeDb.ValidWorkLocationCheck(mEmployee.Id);
                            break;
                        case WorkLocationPromptOptions.WhenAssignedLocalOnly: promptExpected = selectableWorkLocationsExist = locTreeDb.ValidWorkLocationCheck_Local(mEmployee.Id, mInitialLocationId);
                            break;
                        case WorkLocationPromptOptions.AlwaysPrompt: selectableWorkLocationsExist = selectableWorkLocationsExist = locTreeDb.ValidWorkLocationCheck(mEmployee.Id);
                            // Example: AlwaysPrompt with work-order entry enabled and no valid
                            // locations gives false, so the flow skips the selector and goes to
                            // LaunchScanWorkOrder; with entry disabled it prompts anyway.
                            promptExpected = !workOrderEntryEnabled || selectableWorkLocationsExist;
                            break;
                        case WorkLocationPromptOptions.AlwaysPromptLocalOnly: selectableWorkLocationsExist = locTreeDb.ValidWorkLocationCheck_Local(mEmployee.Id, mInitialLocationId);
                            promptExpected = !workOrderEntryEnabled || selectableWorkLocationsExist;
                            break;
                        case WorkLocationPromptOptions.NeverPrompt: promptExpected = false;
                            break;
                        // Any unlisted option value behaves like WhenAssigned.
                        default: promptExpected = selectableWorkLocationsExist = locTreeDb.ValidWorkLocationCheck(mEmployee.Id);
                            break;
                    }
                }

                // Without a config, the UI option from an earlier pass, or the field's default, is
                // kept.
                mWorkOrderUiOption = config?.WorkOrderUiOption ?? mWorkOrderUiOption;
            }

            // The device bypass overrides every prompt decision above and completes with no work
            // location, because mWorkLocation was cleared at the start.
            if (!mSkipDeviceBypass)
            {
                if (mInfo.GuiType.AlwaysBypassWorkLocationSelection())
                {
                    Complete();
                    return;
                }
            }

            if (promptExpected)
            {
                // The selector opens under mWorkLocationParentId, or 0 when that is null, and its
                // title adds the scan prompt when work-order entry is enabled.
                new WorkLocationSelectorVM(mInfo, mEmployee, mWorkLocationParentId ?? 0, workOrderEntryEnabled ? GUIStrings.SelectWorkLocation + " / " + GUIStrings.ScanWorkOrder 
                    : GUIStrings.SelectWorkLocation, selectableWorkLocationsExist, workOrderEntryEnabled, OnWorkLocationPicked,
                    OnWorkOrderScanReceived, workLocationPromptOptions, mWorkOrderUiOption, mSpeakPromptText, mInactivityTimeoutSecs).Launch();
            }
            else if (workOrderEntryEnabled)
            {
                LaunchScanWorkOrder();
            }
            else
            {
                Complete();
            }
        }

        /// <summary>
        /// Opens the secondary generic picker for mWorkLocation, which must already be set. Callers
        /// that pass null make it read the config for that location again.
        /// </summary>
        private void LaunchSelectTemplateGeneric(bool? workOrderEntryEnabled = null)
        {
            // Clearing first means that backing out of this picker leaves no earlier generic for
            // OnWorkOrderScanReceived or Complete to see.
            mLocationGeneric = null;

            if (workOrderEntryEnabled == null)
            {
                using (var sqlConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    sqlConnection.Open();

                    workOrderEntryEnabled = ConfigGetter(sqlConnection).GetAppliedConfigForLocationId(mWorkLocation.Id)?.WorkOrderEntryEnabled ?? false;
                }
            }

            new LocationTemplateGenericPickerOverlayVM(mInfo, mWorkLocation.Id, 
                (bool)workOrderEntryEnabled ? GUIStrings.SelectSecondaryWorkLocation + " / " + GUIStrings.ScanWorkOrder : GUIStrings.SelectSecondaryWorkLocation, OnLocationGenericPicked,
                OnWorkOrderScanReceived, mWorkOrderUiOption, mSpeakPromptText, mInactivityTimeoutSecs)
                .Launch();
        }

        private void LaunchScanWorkOrder()
        {
            WorkOrderEntryHandler.GatherWorkOrder(mInfo, mWorkOrderUiOption, OnWorkOrderScanReceived);
        }

        private void Complete()
        {
            mCallback?.Invoke(mEmployee, mWorkLocationParentId, mWorkLocation, mLocationGeneric, mWorkOrder);
        }

        private void Cancel()
        {
            mCallback?.Invoke(null, null, null, null, null);
        }

        /// <summary>
        /// A null pick cancels the whole flow. Otherwise the picked location is loaded, and its own
        /// config, not the device's, decides whether a work order is asked for.
        /// </summary>
        private void OnWorkLocationPicked(LocationTreeDisplay obj)
        {
            if (obj == null)
            {
                Cancel();
            }
            else
            {
                // Set before the next steps, so a later return to LaunchSelectWorkLocation reopens
                // the selector at this parent.
                mWorkLocationParentId = obj.ParentId;

                var workOrderEntryEnabled = false;

                using (var sqlConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    sqlConnection.Open();
                    var locationGetter = new WcfLocationGetter(sqlConnection);

                    mWorkLocation = locationGetter.GetByPrimaryKey(obj.Id);

                    workOrderEntryEnabled = ConfigGetter(sqlConnection).GetAppliedConfigForLocationId(mWorkLocation.Id)?.WorkOrderEntryEnabled ?? false;
                }

                // A location with a template first needs a generic choice; the flag already read
                // is passed on so the config is not queried twice.
                if (mWorkLocation.TemplateId.HasValue)
                {
                    LaunchSelectTemplateGeneric(workOrderEntryEnabled);
                }
                else if (workOrderEntryEnabled)
                {
                    LaunchScanWorkOrder();
                }
                else
                {
                    Complete();
                }
            }

        }

        /// <summary>
        /// Null means the picker was backed out of, which returns to the work-location selector.
        /// Otherwise the junction's own WorkOrderEnabled decides whether a work order follows.
        /// </summary>
        private void OnLocationGenericPicked(WcfTemplateGenericJunction? templateGeneric)
        {
            if (templateGeneric != null)
            {
                using (var sqlConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    sqlConnection.Open();

                    var nonWcfQueryLimitGetter = new LocationGenericDb(sqlConnection, false);

                    mLocationGeneric = nonWcfQueryLimitGetter.GetById(templateGeneric.Value.GenericId);
                }

                if (templateGeneric.Value.WorkOrderEnabled)
                {
                    LaunchScanWorkOrder();
                }
                else
                {
                    Complete();
                }
            }
            else
            {
                LaunchSelectWorkLocation();
            }
        }

        /// <summary>
        /// Shared by the selector, the generic picker and the standalone scan. A non-blank value
        /// finishes the flow. A blank one steps back to the latest screen that has a choice to
        /// redo, and cancels when nothing has been chosen yet.
        /// </summary>
        private void OnWorkOrderScanReceived(string workOrder)
        {
            Common.Log.Write("User input: " + workOrder);

            if (!string.IsNullOrWhiteSpace(workOrder))
            {
                mWorkOrder = workOrder;
                Complete();
            }
            else if (mLocationGeneric != null)
            {
                LaunchSelectTemplateGeneric();
            }
            else if (mWorkLocation != null)
            {
                LaunchSelectWorkLocation();
            }
            else
            {
                Cancel();
            }
        }
    }
}
