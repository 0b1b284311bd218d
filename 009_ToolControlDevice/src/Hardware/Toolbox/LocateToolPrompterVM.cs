using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GuiShared;
using GuiShared.Device.Hardware.DrawerState;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Wcf;
using ConditionCodes = ToolControlSystem.Enums.ConditionCodes;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Prompt the user to locate 
    /// </summary>
    public class LocateToolPrompterVM
    {
        /// <summary>
        /// Asks the user to confirm a located tool. The callback receives true or false from the
        /// buttons, or null when the overlay is cancelled.
        /// </summary>
        private readonly IDeviceInfo mDeviceInfo;
        private readonly ConditionLocations mDeclineLocation;
        private Action<bool?> mCallback;
        /// <summary>
        /// Guards the callback so a cancel and a button press that race each other still report
        /// only one result.
        /// </summary>
        private readonly object mLockObject = new object();
        private readonly ToolboxOverlayEventWrapper mOverlayWrapper;
    
        /// <summary>
        /// Constructor that calls system sound
        /// </summary>
        /// <param name="userPrompt">user message overlay - primary sentence of "Is This your tool?"</param>
        /// <param name="drawerChangeEventProvider">if a drawer closes on the overlay, cancels the command, null will not be subscribed to the drawer change provider</param>
        /// <param name="callback">completion action callback to be honored - true if user affirms this is their tool, false so they should be told tool was placed in general toolbox</param>
        public LocateToolPrompterVM(IDeviceInfo info, int drawerNumber, string serialNumber, string userPrompt, ConditionLocations acceptLocation, 
            ConditionLocations declineLocation, IDrawerStateChangeEventProvider drawerChangeEventProvider, 
            List<WcfRoi> roiList, Action<bool?> callback, bool cancelOnToolResults = false, string toolDetails = null)
        {
            mCallback = callback;
            mDeviceInfo = info;
            mDeclineLocation = declineLocation;

            var options = new List<IGenericUserFunction>
            {
                new GenericUserCommandVM("✓", GUIStrings.Yes, (Brush)Application.Current.FindResource("StdOkayBrush"), () => { OnDialogResult(true); }, info, acceptLocation, GuiShared.HandlerType.DisplayOverlay),
                new GenericUserCommandVM("X", GUIStrings.No, (Brush)Application.Current.FindResource("StdAlertBrush"), () => { OnDialogResult(false); }, info, declineLocation, GuiShared.HandlerType.DisplayOverlay)
            };

            var toolLocator = new ToolLocatorVM(info, roiList, drawerNumber, serialNumber, userPrompt, true, true, toolDetails, options);

            // Home and cancel are disabled, so only the two buttons, a drawer change or tool
            // results can end the overlay.
            mOverlayWrapper = new ToolboxOverlayEventWrapper(toolLocator, 
                info, drawerChangeEventProvider, 
                OnOverlayCancelledEvent, 
                true,
                cancelOnToolDetectFinish: cancelOnToolResults);

            info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AttentionRequired));
        }

        private void OnOverlayCancelledEvent()
        {
            // The cancel result is reported under the decline location's error handling.
            mDeviceInfo.ErrorHandlerFactory.Invoke(() =>
            {
                lock (mLockObject)
                {
                    mCallback?.Invoke(null);
                    mCallback = null;
                }
            }, mDeclineLocation);
        }

        private void OnDialogResult(bool accepted)
        {
            lock (mLockObject)
            {
                // The overlay is closed before the callback runs. If that close raises the cancel
                // event, the callback has not been cleared yet.
                mOverlayWrapper.CloseOverlay();
                
                mCallback?.Invoke(accepted);
                mCallback = null;
            }
        }
    }
}
