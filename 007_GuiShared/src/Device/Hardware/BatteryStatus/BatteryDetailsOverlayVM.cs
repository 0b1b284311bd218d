/*
 * View model for the battery details overlay, built around a BatteryStatusMonitor. When the
 * display manager has an embedded display, a controller is created for it and is disposed when the
 * overlay finishes. Cancelling while the monitor is in eject mode first asks the user whether to
 * leave that mode. The QR action first asks whether to encode the status summary or the selected
 * battery.
 */
using Common;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GuiShared.ViewModels;

namespace GuiShared.Device.Hardware.BatteryStatus
{
   public class BatteryDetailsOverlayVM:AbstractStandardDeviceOverlayBaseVM
   {
      private BatteryEmbeddedDisplayController mDisplayController;

      public BatteryDetailsOverlayVM(BatteryStatusMonitor statusMonitor,
                                     IDisplayManagerBase info)
         : base(GUIStrings.BatteryDetails, info, HelpMenuKey.DIAG_BATTERY_STATUS_MONITOR)
      {
         StatusMonitor = statusMonitor;

         if (Info.EmbeddedDisplay != null)
         {
            // CancelCommand is handed to the controller, so it can trigger the same cancel path as
            // the overlay.
            mDisplayController = new BatteryEmbeddedDisplayController(statusMonitor, info, CancelCommand);
         }
      }

      protected override void OnFinished()
      {
         if (mDisplayController != null)
         {
            mDisplayController.Dispose();
            // Clearing the field makes a second OnFinished call skip disposal.
            mDisplayController = null;
         }
         base.OnFinished();
      }

      public BatteryStatusMonitor StatusMonitor { get; }

      protected override void CancelCommandExecute()
      {
         if (StatusMonitor.IsEjectMode)
         {
            Log.Write("Still in battery replace mode, asking user to end replace mode (yes) or abort cancel (no)");
            new DialogOverlayVM(GUIStrings.BatteryReplaceModeActiveWarning, Info,
                                OnChangeSwapModeResponse, $"{GUIStrings.Cancel}: {GUIStrings.BatteryReplaceMode}", GUIStrings.Back).Launch();
         }
         else
         {
            base.CancelCommandExecute();
         }
      }

      private void OnChangeSwapModeResponse(bool sendLeaveSwapMode)
      {
         Log.Write($"User response {sendLeaveSwapMode}");
         // Answering no leaves the overlay open and eject mode unchanged.
         if (sendLeaveSwapMode)
         {
            // The eject-mode command is only issued while eject mode is still on and no eject
            // command is running, so a repeat is not sent.
            if (StatusMonitor.IsEjectMode && !StatusMonitor.EjectCommandExecuting)
            {
               StatusMonitor.SetBatteryEjectModeCommand.Execute(null);
            }

            base.CancelCommandExecute();
         }
      }

      private bool mShowSummaryForQrString = true;
      protected override void QrCommandExecute()
      {
         new DialogOverlayVM(GUIStrings.SelectOptionPrompt, Info, OnQrOptionSelected,
                             GUIStrings.Summary, $"{GUIStrings.BatteryDetails}\n{GUIStrings.SelectedItems}").Launch();
      }

      private void OnQrOptionSelected(bool isSummarySelected)
      {
         // GetQrString reads this flag to choose between summary text and selected-battery text.
         mShowSummaryForQrString = isSummarySelected;
         base.QrCommandExecute();
      }

      protected override string GetQrString()
      {
         if (StatusMonitor != null)
         {
            if (mShowSummaryForQrString)
            {
               return StatusMonitor.Status?.LogInfoShort() ?? "null";
            }
            return StatusMonitor.SelectedBattery?.LogInfo() ?? "null";
         }
         return "null";
      }
   }
}
