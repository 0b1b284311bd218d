/*
 * Collects a work order from the user in one of three input styles and checks it before handing it
 * back through a callback. GatherWorkOrder picks a barcode scan request, a ten-key keypad or a
 * full keyboard overlay from WorkOrderUiOptions. The keyboard styles use
 * WorkOrderTouchScreenKeyboardOverlayVM, whose accept command and Zebra scans both go through
 * WorkOrderEntryValidator. That validator trims the text and checks its length and digits. When
 * the work order whitelist table has entries, it also accepts only values found there.
 */
using GuiShared;
using System;
using System.Linq;
using System.Windows;
using Database.Getters;
using System.Data.Common;

using Database;
using static GuiShared.ViewModels.TouchScreenKeyboardOverlayVM;
using GuiShared.ViewModels;
using static GuiShared.Events;
using Common.EventAggregator.Events;
using ToolControlSystem;
using ToolControlSystem.Enums;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.WorkLocations
{
    public static class WorkOrderEntryHandler
    {
        public static void GatherWorkOrder(IDisplayManagerBase info, WorkOrderUiOptions uiOptions, Action<string> callback)
        {
            switch (uiOptions)
            {
                // Scan path: the scanned value goes straight to the callback, with
                // IsValidWorkOrderScan as its validator here; WorkOrderEntryValidator is not
                // called on this path.
                case WorkOrderUiOptions.ScanProgressBar:
                    new UserScanRequestVM(LocalizedText.GUIStrings.ScanWorkOrder,
                        x => callback(x),
                        info,
                        validator: x => WorkOrderValidator.IsValidWorkOrderScan(x, info)
                        ).Launch();
                    break;
                case WorkOrderUiOptions.TouchScreen10Key:
                    // Ten-key: the first validator needs at least one character and only digits,
                    // while the second, passed as byCharValidator, also accepts empty text.
                    new WorkOrderTouchScreenKeyboardOverlayVM(info, TouchScreenKeyboardKeySets.TenKey, uiOptions, callback,
                        x => IsNumberValidator(x, false),
                        y => IsNumberValidator(y, true),
                        inactivityTimeoutSeconds: 15
                        ).Launch();
                    break;
                case WorkOrderUiOptions.TouchScreenFull:
                    // Full keyboard: any non-blank text up to WORK_ORDER_MAX_LENGTH passes, and no
                    // byCharValidator is set.
                    new WorkOrderTouchScreenKeyboardOverlayVM(info, TouchScreenKeyboardKeySets.FullKeyboard, uiOptions, callback,
                        IsNotBlankValidator, null,
                        inactivityTimeoutSeconds: 15
                        ).Launch();
                    break;
                default:
                    throw new NotImplementedException(uiOptions.ToString());
            }
        }

        #region Validators
        /// <summary>
        /// null is always rejected and "" returns allowEmpty; "123" passes and "12a" fails.
        /// char.IsDigit accepts any Unicode decimal digit, not only ASCII 0-9.
        /// </summary>
        private static bool IsNumberValidator(string input, bool allowEmpty)
        {
            if (input == null)
                return false;

            if (input.Length == 0)
                return allowEmpty;

            return input.All(c => char.IsDigit(c));
        }

        /// <summary>
        /// The length is checked on the untrimmed input, unlike WorkOrderEntryValidator, which
        /// trims first.
        /// </summary>
        private static bool IsNotBlankValidator(string input)
        {
            return !(string.IsNullOrWhiteSpace(input)
                || input.Length > Database.Update.EventLogDb.WORK_ORDER_MAX_LENGTH);
        }
        /// <summary>
        /// Returns null on success with result set to the work order to use, or a ValidationError
        /// with index -1 (there is no row) and result null.
        /// </summary>
        public static ValidationError WorkOrderEntryValidator(string input, IDisplayManagerBase info, WorkOrderUiOptions uiOption, out string result)
        {
            result = null;
            if (string.IsNullOrWhiteSpace(input))
                return new ValidationError(-1, ValidationErrorTypes.Empty, FieldTypes.WorkOrder, string.Empty);

            // Trimming comes before the length and digit checks, so " 123 " passes the ten-key
            // check as "123".
            var workOrderTrimmed = input.Trim();

            if (workOrderTrimmed.Length > Database.Update.EventLogDb.WORK_ORDER_MAX_LENGTH)
                return new ValidationError(-1, ValidationErrorTypes.DataTooLarge, FieldTypes.WorkOrder, workOrderTrimmed);

            if (uiOption == WorkOrderUiOptions.TouchScreen10Key && !workOrderTrimmed.All(c => char.IsDigit(c)))
            {
                return new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.WorkOrder, workOrderTrimmed,
                    LocalizedText.GUIStrings.ValueMustBePositiveNumber);
            }

            using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();

                var wlFinder = new WorkOrderWhiteListGetter(connection);
                // An empty whitelist table turns the whitelist check off, and any trimmed value is
                // accepted.
                if (wlFinder.IsTableEmpty())
                {
                    result = workOrderTrimmed;
                    return null;
                }

                // result takes the value returned by the whitelist lookup rather than the typed
                // text.
                var wlMatch = wlFinder.GetByPrimaryKey(workOrderTrimmed);
                result = wlMatch;
                if (wlMatch == null)
                {
                    return new ValidationError(-1, ValidationErrorTypes.InvalidAgainstWhitelist, FieldTypes.WorkOrder, workOrderTrimmed);
                }
            }

            return null;
        }
        #endregion
    }

    public class WorkOrderTouchScreenKeyboardOverlayVM : TouchScreenKeyboardOverlayVM
    {
        private readonly WorkOrderUiOptions mWoUiOption;

        public WorkOrderTouchScreenKeyboardOverlayVM(IDisplayManagerBase info, TouchScreenKeyboardKeySets keySet,
            WorkOrderUiOptions woUiOption, Action<string> callback, Func<string, bool> validator = null,
            Func<string, bool> byCharValidator = null, int inactivityTimeoutSeconds = 0) :
            base(info, keySet, LocalizedText.GUIStrings.EnterWorkOrder, string.Empty, callback,
                Database.Update.EventLogDb.WORK_ORDER_MAX_LENGTH, validator, byCharValidator, inactivityTimeoutSeconds)
        {
            mWoUiOption = woUiOption;

            // Scans are received for as long as the overlay is open and are delivered on the UI
            // thread; OnFinished removes the subscription, so an instance keeps receiving scans
            // until it ends through OnFinished.
            Info.EventManager.GetEvent<UserScanReceivedEvent>()
                .Subscribe(OnUserScanReceived, ThreadOption.UIThread, true);
        }

        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<UserScanReceivedEvent>()
                .Unsubscribe(OnUserScanReceived);

            base.OnFinished();
        }

        /// <summary>
        /// Accepting does not finish directly; typed text goes through the same final validation as
        /// a Zebra scan.
        /// </summary>
        protected override void AcceptCommandExecute(object a)
            => FinalValidation(Text);

        private void FinalValidation(string workOrderText)
        {
            // On success Finish gets the validated value, not the raw text; on error an error
            // overlay is shown and Finish is not called, so the entry can be tried again.
            var workOrderValidationError = WorkOrderEntryHandler.WorkOrderEntryValidator(workOrderText, Info, mWoUiOption, out string finalWorkOrder);

            if (workOrderValidationError == null)
                Finish(finalWorkOrder);
            else
                new ErrorMessageOverlayVM(LocalizedText.GUIStrings.Invalid + " " + LocalizedText.GUIStrings.WorkOrder, Info, null, workOrderValidationError.TypeAndValueOnlyString(), null).Launch();
        }

        private void OnUserScanReceived(UserScanData data)
        {
            // Only Zebra scans are taken here; other scan sources are ignored while the keyboard
            // is open.
            if (data.ScanSource == UserScanSources.Zebra)
                FinalValidation(data.ScanValue);
        }
    }
}
