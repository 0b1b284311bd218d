/*
 * Checks tool quantity monitor settings. The minimum must not exceed the maximum, and the minimum,
 * maximum, reorder point and reorder quantity must not be negative. The array overload gathers the
 * errors of each monitor in turn. The single-monitor overload passes the monitor's own values to
 * the override overload. Callers can thus check proposed values against a monitor's master tool id
 * and location path without changing the monitor.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfToolQuantityMonitorValidator
    {
        /// <summary>
        /// Errors are concatenated in array order, so an empty array gives an empty list.
        /// </summary>
        public static List<ValidationError> Validate(this WcfToolQuantityMonitor[] items)
        {
            var validationErrors = new List<ValidationError>();

            foreach (var tqm in items)
            {
                validationErrors.AddRange(tqm.Validate());
            }

            return validationErrors;
        }

        public static List<ValidationError> Validate(this WcfToolQuantityMonitor qtyMon)
        {
            return qtyMon.Validate(qtyMon.Minimum, qtyMon.Maximum, qtyMon.ReorderPoint, qtyMon.ReorderQuantity);
        }

        /// <summary>
        /// The override values replace only the four quantities. Errors are still tagged with the
        /// monitor's master tool id and location path.
        /// </summary>
        public static List<ValidationError> Validate(this WcfToolQuantityMonitor qtyMon,
                                                     decimal? minimumOverride, decimal? maximumOverride, decimal? reorderPointOverride, decimal? reorderQuantityOverride)
        {
            var validationErrors = new List<ValidationError>();

            var masterToolId = qtyMon.MasterToolID;
            var lp = qtyMon.LocationPath;

            // A lifted comparison on nullable decimals is false when either side is null. For
            // example, a minimum of 5 with a maximum of 3 fails, while a minimum of 5 with a null
            // maximum is not compared.
            if (minimumOverride > maximumOverride)
            {
                validationErrors.Add(new ValidationError(masterToolId, ValidationErrorTypes.OutOfRange, FieldTypes.QuantityMonMinimum, minimumOverride.ToString(), 
                                                                            $"{lp}: {FieldTypes.QuantityMonMinimum} ({minimumOverride}) > {FieldTypes.QuantityMonMaximum} ({maximumOverride})"));
            }
            // Each value is checked separately from the range test above. A single value can
            // therefore add more than one error.
            validationErrors.AddRange(minimumOverride.CheckForNegative(masterToolId, FieldTypes.QuantityMonMinimum, lp));
            validationErrors.AddRange(maximumOverride.CheckForNegative(masterToolId, FieldTypes.QuantityMonMaximum, lp));
            validationErrors.AddRange(reorderPointOverride.CheckForNegative(masterToolId, FieldTypes.ReorderPoint, lp));
            validationErrors.AddRange(reorderQuantityOverride.CheckForNegative(masterToolId, FieldTypes.ReorderQuantity, lp));

            return validationErrors;
        }
    }
}
