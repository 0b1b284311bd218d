/*
 * Asks the operator, through a tool-locator overlay, whether tools in a drawer that are issued to
 * other people are being returned, and reports the answer through a two-flag callback. The
 * constructor builds Yes and No commands, loads one ROI per cached tool from the database, picks
 * the name shown in the prompt, opens the overlay and queues an alarm sound. Yes or No closes the
 * overlay and calls back with (answer, false). Cancellation from the overlay wrapper calls back
 * with (false, true).
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.Device.Hardware.DrawerState;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Images;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ReturnOtherUsersToolPrompter
    {

        #region Public

        public ReturnOtherUsersToolPrompter(IDeviceInfo info, int drawerNumber, IDrawerStateChangeEventProvider drawerChangeEventProvider, 
            List<ToolDetectData> toolCache, Action<bool, bool> callback)
        {
            mCallback = callback;

            var userFunctions = new List<IGenericUserFunction>
            {
                new GenericUserCommandVM("✓", GUIStrings.Yes, 
                    (System.Windows.Media.Brush)System.Windows.Application.Current.FindResource("StdOkayBrush"), 
                    () => OnDialogResult(true), info, ConditionLocations.YesButton, HandlerType.DisplayOverlay),
                new GenericUserCommandVM("X", GUIStrings.No, 
                    (System.Windows.Media.Brush)System.Windows.Application.Current.FindResource("StdAlertBrush"), 
                    () => OnDialogResult(false), info, ConditionLocations.NoButton, HandlerType.DisplayOverlay)
            };

            // First() throws on an empty toolCache, so callers must pass at least one tool.
            var firstTool = toolCache.First();

            // Starts from the first tool's issuee; the name is "" when that tool has no issued
            // record.
            string userName = firstTool.ToolData.IssuedTool?.Employee.DisplayName ?? "";
            var wcfRois = new List<WcfRoi>(toolCache.Count);

            using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                var roiGetter = new WcfRoiGetter(conn);
                foreach (var td in toolCache)
                {
                    // One ROI per tool, in toolCache order, looked up by pocket id while the
                    // connection is open.
                    wcfRois.Add(roiGetter.GetByPocketId(td.PocketData.Cache.PocketID));

                    // Any tool whose issuee name differs switches the prompt to the generic text;
                    // for example, issuees A, A, B give OtherUsers instead of A.
                    if (!string.Equals(userName, td.ToolData.IssuedTool?.Employee.DisplayName))
                    {
                        userName = GUIStrings.OtherUsers;
                    }
                }
            }

            var locatorVM =
                new ToolLocatorVM(info, wcfRois, drawerNumber, info.Device.SerialNumber,
                    string.Format(GUIStrings.AreYouReturningOtherUsersTool, userName), true, true, null, userFunctions, false);

            mOverlayWrapper = new ToolboxOverlayEventWrapper(locatorVM, info, drawerChangeEventProvider,
                OnOverlayCancelled, true);

            // The sound is published on a background task with exceptions logged, so the
            // constructor returns without waiting for it.
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                info.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PowerLoggerAlarm, locatorVM.UserMessage));
            });
        }
        #endregion

        #region Private Methods

        private void OnOverlayCancelled()
        {
            // A true second flag marks a cancel rather than an answer, so the first flag is always
            // false here.
            mCallback?.Invoke(false, true);
        }

        private void OnDialogResult(bool accepted)
        {
            // Close overlay if it's open.
            mOverlayWrapper.CloseOverlay();
            // The callback runs only after the overlay has been closed.
            mCallback?.Invoke(accepted, false);
        }
        #endregion

        #region Members

        /// <summary>
        /// First argument is whether the operator answered Yes, second is whether the overlay was
        /// cancelled.
        /// </summary>
        private readonly Action<bool, bool> mCallback;
        private readonly ToolboxOverlayEventWrapper mOverlayWrapper;
        #endregion
    }
}
