/*
 * Runs the locker bag-pickup workflow as a fixed sequence of steps: download the bags awaiting
 * pickup, let the user choose bags, open the doors and wait for tag scans, report the picked-up
 * tools to the service, show a summary with an optional receipt, and finally report any door
 * error. Each step hands control on by calling NextTask, with null to go on or a ConditionInfo to
 * stop with that condition. The steps share state through fields. The downloaded mBags feed the
 * selection screen, and mSelectedTools is set there and read by every later step. The door step
 * fills mToolStatusUpdates, mBagsWithUnattachedTags and mDoorError for use further on.
 */
using Database.DisplayClasses;
using System;
using System.Collections.Generic;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using Common;
using System.Linq;
using ToolControlGUI;
using ToolControlDevice.LockerHub;
using ToolControlGUI.Tools.InProcess;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.LocalizedText;
using ToolControlSystem;
using CompositePresentationEvent = Common.EventAggregator.Events.CompositePresentationEvent<GuiShared.SoundInfo>;

namespace ToolControlDevice.Hardware.LockerHub.Pickup
{
    public class PickupStateManager : AbstractToolReturnWorkFlow
    {
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly WcfDropOffDeviceLogInInfo mDropOffInfo;

        private List<ToolDisplayBag> mBags;
        private List<ToolDisplayBag> mSelectedTools;
        private List<WcfToolStatusUpdate> mToolStatusUpdates;
        private List<ToolDisplayBag> mBagsWithUnattachedTags;
        /// <summary>
        /// Holds a door-step condition that did not stop the workflow, so it can be reported in the
        /// last step; if none was recorded it keeps default(ConditionCodes).
        /// </summary>
        private ConditionCodes mDoorError;

        public PickupStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, WcfDropOffDeviceLogInInfo dropOffInfo)
            : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
            mDropOffInfo = dropOffInfo;
        }

        /// <summary>
        /// The order matters, because each step reads fields filled by the ones before it (for
        /// example, PickUpTools needs mSelectedTools and mToolStatusUpdates).
        /// </summary>
        protected override List<Action> MakeTaskList()
        {
            return new List<Action>
            {
                GetInfoFromService,
                SelectPickupTools,
                GrantToolAccessAndWaitForTagScan,
                RequestPickupToolUpdates,
                FinalUserFeedback,
                ReportPendingHardwareErrors
            };
        }

        private void GetInfoFromService()
        {
            new PleaseWaitVM(() =>
            {
                // Failures of the download are tied to the DownloadingInfoFromDropOffDevice
                // location, so errors raised here are reported against that step.
                mBags = LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.DownloadingInfoFromDropOffDevice, () =>
                {
                    // Bags are sorted by the lowest compartment among their tools, so a bag in
                    // compartments 7 and 3 (key 3) comes before one in compartment 5; a bag with
                    // no tools has a null key and sorts first.
                    return mInfo.ServiceInterface.TrackingBagPickupListGet()
                        .OrderBy(tb => tb.ToolsInProcess.OrderBy(tip => tip.Compartment).FirstOrDefault()?.Compartment) 
                        .Select(tb => new ToolDisplayBag(tb)).ToList();
                }, true, true);

                // Reached only after mBags is assigned, so the selection screen always sees the
                // downloaded list.
                NextTask(null, true);
            },
            GUIStrings.Downloading,
            mInfo,
            ConditionLocations.DownloadingInfoFromDropOffDevice,
            null,
            false,
            () =>
            {
                // Cancelling the wait screen ends the workflow with ProcessCancelled instead of
                // going on to selection.
                NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.DownloadingInfoFromDropOffDevice), true);
            }).Launch();
        }

        private void SelectPickupTools()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.SelectReturningToolsUI, mInfo, () =>
            {
                // The trailing true and 15 ask the screen to speak instructions and to time out
                // after 15 seconds of inactivity.
                new ToolPickUpSelectVM(mBags, mInfo, t =>
                {
                    // A null list (cancel) and an empty list both count as zero, and both end the
                    // workflow with ProcessCancelled instead of going on to the door step.
                    var selectedToolCount = t?.Count() ?? 0;

                    Log.Write($"User selected {selectedToolCount} tools");

                    mSelectedTools = t;

                    NextTask(
                        selectedToolCount != 0
                        ? null
                        : new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.SelectReturningToolsUI),
                        true);
                }, true, 15).Launch();
            }, null);
        }

        private void GrantToolAccessAndWaitForTagScan()
        {
            new GrantDoorAccessAndWaitForTagScan(mInfo,
                mToolDisplayCache,
                mDropOffInfo,
                mSelectedTools,
                (condition, additionalData) =>
                {
                    // The fields are replaced only when the door step reports a non-empty list, so
                    // they stay null when nothing was returned.
                    if (additionalData.Item1?.Count > 0)
                    {
                        mToolStatusUpdates = additionalData.Item1;
                    }

                    if (additionalData.Item2?.Count > 0)
                    {
                        mBagsWithUnattachedTags = additionalData.Item2;
                    }

                    // InvalidCondition serves as "no condition": if it is still set after the
                    // switch, the workflow continues instead of stopping.
                    ConditionCodes nextCondition = ConditionCodes.InvalidCondition;

                    switch (condition)
                    {
                        case ConditionCodes.ProcessCancelled:
                            nextCondition = condition;
                            break;

                        case ConditionCodes.ToolsNotRemoved:
                        case ConditionCodes.AllToolsRemoved:

                            // With an empty selection, the removal sounds play and the workflow
                            // stops with the condition. Otherwise the condition is kept in
                            // mDoorError and the service update still runs, so the picked-up tools
                            // are recorded before the error is reported.
                            if (mSelectedTools.Count == 0)
                            {
                                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.DeviceDisabled));
                                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolRemoved));
                                nextCondition = condition;
                            }
                            else
                            {
                                mDoorError = condition;
                            }
                            break;

                        default:
                            // Any unexpected condition is logged and ends the workflow rather than
                            // being ignored.
                            Log.Write(Log.Type.Error, $"Not implemented condition code: {condition}");
                            nextCondition = condition;
                            break;
                    }

                    // For example, AllToolsRemoved with bags still selected leaves nextCondition
                    // as InvalidCondition, so NextTask gets null and the workflow moves on to
                    // RequestPickupToolUpdates.
                    NextTask(nextCondition == ConditionCodes.InvalidCondition ? null : new ConditionInfo(nextCondition, ConditionLocations.WaitingForPickupToolsTagScan), true);
                })
            .Start();
        }

        private void RequestPickupToolUpdates()
        {
            new PleaseWaitVM(() =>
            {
                mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.LockerServicesTimeout, () =>
                {
                    // Every tool-in-process Id from every selected bag goes into one flat list;
                    // two bags holding 2 and 3 tools send 5 Ids.
                    mInfo.ServiceInterface.PickUpTools(mSelectedTools.SelectMany(bag => bag.ToolsInProcess.Select(tip => tip.Id)).ToList(), mToolStatusUpdates);

                    // Called inside the service operation, so the workflow advances only once
                    // PickUpTools has returned.
                    NextTask(null, true);
                }, false, true);
            },
            GUIStrings.Downloading,
            mInfo,
            ConditionLocations.LockerServicesTimeout,
            null,
            condition =>
            {
                // Service failures go to ServiceExceptionHandler under the LockerServicesTimeout
                // location instead of advancing the workflow.
                ServiceExceptionHandler(condition, ConditionLocations.LockerServicesTimeout);
            }, false).Launch();
        }

        private void FinalUserFeedback()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.SessionSummaryScreenException, mInfo, () =>
            {
                // The time and counts are captured once, so the receipt shows the same values
                // whether it prints now or later from the summary screen.
                var eventTime = DateTime.UtcNow;
                var bagCount = mSelectedTools.Count;
                var toolCount = mSelectedTools.Sum(bag => bag.NumberOfToolsInBag);

                Action printReceiptCallback = null;

                // When no printer supports receipts, printReceiptCallback stays null and no
                // receipt is printed.
                if (ToolControlGUI.Printer.ReceiptMaker.IsPrintSupported(mInfo.Printers, out string message))
                {
                    //start printing in the background because there is a missing tags warning
                    if (mBagsWithUnattachedTags?.Count > 0)
                    {
                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => PrintPickupReceipt(eventTime, bagCount, toolCount));
                    }
                    else
                    {
                        // With no missing tags, printing is left to the summary screen, which gets
                        // this callback.
                        printReceiptCallback = () => PrintPickupReceipt(eventTime, bagCount, toolCount);
                    }
                }

                // Blocks until the summary screen finishes through its continue callback or its
                // other callback, and only then advances the workflow.
                LaunchSummaryScreenAndWait(x =>
                    ToolControlGUI.Shared.Devices.SessionSummaryFactory.CreateToolPickUpSessionSummaryVM(
                        bags: mSelectedTools,
                        info: mInfo,
                        continueCallback: x.Item1,
                        printReceiptCallback: printReceiptCallback,
                        10,
                        callback: x.Item2));

                NextTask(null, true);
            });
        }

        private void PrintPickupReceipt(DateTime eventTime, int bagCount, int toolCount)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.PickUpReceiptPrintException, mInfo, () =>
            {
                // The UTC event time is turned into local time for the printed date and time line.
                ToolControlGUI.Printer.ReceiptMaker.PrintReceipt(mInfo, new List<string>
                {
                    $"Pick up receipt for {mInfo.CurrentEmployee.DisplayName}",
                    $"{eventTime.ToLocalTime().ToShortDateString()} {eventTime.ToLocalTime().ToShortTimeString()} at {mInfo.DeviceLocation.Name}",
                    $"{bagCount} tool bags containing {toolCount} items picked up"
                },
                mgr =>
                {
                    // Each bag whose tag was not attached gets a blank line, a description line
                    // and a barcode of its BagTag, after a single warning header.
                    if (mBagsWithUnattachedTags?.Count > 0)
                    {
                        mgr.AddLine(string.Empty);
                        mgr.AddLine(GUIStrings.MissingTagsWarning);

                        foreach (var bag in mBagsWithUnattachedTags)
                        {
                            mgr.AddLine(string.Empty);
                            mgr.AddLine($"{bag.PrimaryGridData},  {bag.ToolDescriptionString}");
                            mgr.AddBarCodeLine(bag.BagTag);
                        }
                    }
                });

            });
        }

        private void ReportPendingHardwareErrors()
        {
            // This is the last step, and it always passes mDoorError on, so a door condition
            // deferred earlier surfaces here.
            NextTask(new ConditionInfo(mDoorError, ConditionLocations.BagPickupCompleteReportingErrorsWorkflow), false);
        }
    }
}
