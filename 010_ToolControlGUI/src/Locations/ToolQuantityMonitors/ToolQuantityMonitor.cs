/*
 * Holds two view models for tool quantity monitors: a location picker and an overlay that edits a
 * monitor's stock thresholds. The picker shows the location tree under the current location and
 * uses a per-node permission check. The overlay shows the Minimum, Maximum, ReorderPoint and
 * ReorderQuantity values as editable strings. Save parses all four, validates them together,
 * copies them onto the monitor it was given and marks it changed. Cancel only sets a flag. Both
 * paths end in OnFinished, which reports the cancelled flag to the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Database;
using Database.Update;
using Database.Validators;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public class ToolQuantityMonitorLocationPickerVM : LocationTreePickerOverlayVM
    {
        /// <summary>
        /// The first lambda builds the tree from the current location's id. The second decides, for
        /// each node id, whether the current employee may select it.
        /// </summary>
        public ToolQuantityMonitorLocationPickerVM(
            IDisplayManagerInfo info, int? initialSelectedId, Action<LocationTreeDisplay> callback)
            : base(
                info,
                db => db.GetLocationTreeDisplay(info.CurrentLocation.Id),
#pragma warning disable CS0618 // Type or member is obsolete
                (db, nodeId) => db.PermissionCheck(info.CurrentEmployee.Id, nodeId, Permissions.CanSelectForConfigHistoryView),
#pragma warning restore CS0618 // Type or member is obsolete
                GUIStrings.Select + @": " + GUIStrings.Location,
                initialSelectedId,
                callback)
        {
        }
    }

    public class ToolQuantityMonitorOverlayVM : AbstractOverlayVM
    {
        public ToolQuantityMonitorOverlayVM(IDisplayManagerInfo info, WcfToolQuantityMonitor qtyMonitor, Action<bool> callback)
            : base(info)
        {
            mCallback = callback;

            QuantityMonitor = qtyMonitor;

            // A null threshold becomes a null string, which StringToDecimal turns back into null,
            // so an unset value stays unset after a save.
            Minimum = qtyMonitor.Minimum?.ToString();
            Maximum = qtyMonitor.Maximum?.ToString();
            ReorderPoint = qtyMonitor.ReorderPoint?.ToString();
            ReorderQuantity = qtyMonitor.ReorderQuantity?.ToString();

            // Both commands can always execute. Bad input is rejected inside SaveCommandExecute by
            // throwing, not by disabling the command.
            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SaveTrackingQuantityOverlay, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SaveCommandExecute(),
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelTrackingQuantityOverlay, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => CancelCommandExecute(),
            };
        }

        public WcfToolQuantityMonitor QuantityMonitor { get; }

        public string Minimum { get; set; }

        public string Maximum { get; set; }

        public string ReorderPoint { get; set; }

        public string ReorderQuantity { get; set; }

        public ICommand SaveCommand { get; }

        private void SaveCommandExecute()
        {
            // The fields are parsed in order, so the first field that is not a number throws
            // before the validator runs, and later fields are not checked.
            var min = StringToDecimal(Minimum, FieldTypes.Minimum);
            var max = StringToDecimal(Maximum, FieldTypes.Maximum);
            var rePt = StringToDecimal(ReorderPoint, FieldTypes.ReorderPoint);
            var reQty = StringToDecimal(ReorderQuantity, FieldTypes.ReorderQuantity);

            // The validator receives the monitor and all four parsed values together, so rules
            // that compare the values, such as the minimum against the maximum, can be checked
            // before anything is written.
            var errors = WcfToolQuantityMonitorValidator.Validate(QuantityMonitor, min, max, rePt, reQty);
            if (errors.Count > 0)
            {
                throw new ToolControlValidationException(ConditionLocations.SaveTrackingQuantityOverlay, errors);
            }

            // The monitor is changed only after validation passes, so a failed save leaves the
            // caller's object as it was.
            QuantityMonitor.Minimum = min;
            QuantityMonitor.Maximum = max;
            QuantityMonitor.ReorderPoint = rePt;
            QuantityMonitor.ReorderQuantity = reQty;

            QuantityMonitor.IsChanged = true;
            OnFinished();
        }

        /// <summary>
        /// Blank or whitespace input means "not set" and returns null. For example, "12.5" returns
        /// 12.5 under the current culture's number format, and "abc" throws an InvalidFormat error
        /// for that field.
        /// </summary>
        private decimal? StringToDecimal(string value, FieldTypes fieldType)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            decimal d;
            if (decimal.TryParse(value, out d))
            {
                return d;
            }

            // The error uses -1 as its id and the cell-edit condition location, not the overlay's
            // save location.
            throw new ToolControlValidationException(ConditionLocations.ToolQuantityMonitorCellEdit, new List<ValidationError>
            {
                new ValidationError(-1, ValidationErrorTypes.InvalidFormat, fieldType, value, null)
            });
        }

        public ICommand CancelCommand { get; }

        private void CancelCommandExecute()
        {
            // mCancelled starts as false, so only this path reports true to the callback.
            mCancelled = true;
            OnFinished();
        }

        protected override void OnFinished()
        {
            // The callback runs before the base finishing logic, and a null callback is skipped.
            mCallback?.Invoke(mCancelled);
            base.OnFinished();
        }

        private Action<bool> mCallback;
        private bool mCancelled;
    }
}
