/*
 * Turns the quantity cell of an import row into a pair: how many records to create and the
 * quantity each record carries. Restart must run first, to find the column and to forget any
 * earlier choice to treat blank cells as one. A cell may be blank, double or string, and is
 * converted to a decimal. Any other type, an unparsable string, or a value the quantity validator
 * rejects throws a validation exception. Durable issue behaviors split the quantity into that many
 * single units, while other behaviors keep one record with the full amount.
 */
using System;
using System.Data;
using System.Collections.Generic;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem.Enums;
using ToolControlSystem;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Tools.Importer
{
    /// <summary>
    /// Gets the Quantity field from the Importer source, and converts it to a validated value
    /// </summary>
    internal class QuantityGetter:AbstractToolImporterGetter
    {
        /// <summary>
        /// A negative value makes every row count as 1.
        /// </summary>
        int mColumnIndex;
        /// <summary>
        /// Set when the user picks the assume-one option, so later blank cells become 1 without a
        /// prompt until the next Restart.
        /// </summary>
        bool mSetBlankQtyToOne;

        public QuantityGetter(IDisplayManagerInfo info): base(info, false)
        {
        }

        public void Restart(NameId[] mappedColumns)
        {
            mSetBlankQtyToOne = false;
            mColumnIndex = FindMappedColumn((int)ToolImportMappableFields.Quantity, mappedColumns);
        }

        public (int metadataCount, decimal actualQuantity) GetQuantity(DataRow row, IssueBehavior issueBehavior, string tag)
        {
            decimal qty = -1;
            decimal actualQuantity;
            int metadataCount;

            if(mColumnIndex < 0)
            {
                qty = 1;
            }
            else
            {
                var cell = row[mColumnIndex];                            
                ValidationError validationError = null;

                if(Convert.IsDBNull(cell))
                {
                    if(mSetBlankQtyToOne)
                    {
                        qty = 1;
                    }
                    else
                    {
                        // Cancel throws an Aborted ToolControlException from inside the prompt's
                        // action.
                        CreatePromptAndWaitForResult(GUIStrings.Quantity+": "+GUIStrings.CannotBeBlank, new List<(string, System.Action)>{(GUIStrings.BlankQuantityAssumeOne, delegate(){qty=1; mSetBlankQtyToOne = true;}),(GUIStrings.Cancel, delegate{throw new ToolControlException(new ConditionInfo(ConditionCodes.Aborted, ConditionLocations.ToolImporterGUI, null), null);})}, ConditionLocations.ToolImporterGUI);                    
                    }
                }
                else if(cell.GetType() == typeof(double))
                {
                    // Numeric cells arrive as double and are cast straight to decimal.
                    qty = (decimal)(double)cell;
                }
                else if(cell.GetType() == typeof(string))
                {
                    // Parsing uses decimal.TryParse with the current culture. On failure, a
                    // DataMismatch error carries the raw text.
                    if(!decimal.TryParse((string)cell, out qty))
                    {
                        validationError = new ValidationError(-1, ValidationErrorTypes.DataMismatch, FieldTypes.Quantity, cell.ToString(), null);
                    }
                }
                else
                {
                    // Any other cell type is reported as a mismatch that names the type.
                    validationError = new ValidationError(-1, ValidationErrorTypes.DataMismatch, FieldTypes.Quantity, cell.GetType().ToString(), null);
                }

                if(validationError == null)
                {
                    Database.Validators.WcfToolValidator.ValidateQuantity(issueBehavior, qty, -1, out validationError);
                }

                if(validationError != null)
                {
                    throw new ToolControlValidationException(ConditionLocations.ToolImporterGUI, new List<ValidationError>{validationError});
                }

                if(IssueBehaviorHelper.IsDurable(issueBehavior))
                {
                    // A durable quantity below 1, such as 0, is raised to 1, so at least one
                    // record results.
                    qty = Math.Max(1, qty);
                }
            }

            if(!IssueBehaviorHelper.IsDurable(issueBehavior))
            {
                metadataCount = 1;
                actualQuantity = qty;
            }
            else
            {
                // The cast drops any fraction. A durable 3 gives (3, 1), and a durable 2.7 gives
                // (2, 1). A non-durable 2.5 gives (1, 2.5).
                metadataCount = (int)qty;
                actualQuantity = 1;
            }

            // A tagged durable row with a quantity above 1 throws an InformationalWarning that
            // lists the quantity, tag and issue behavior. For example, a quantity of 3 with a tag
            // throws instead of returning (3, 1).
            if(IssueBehaviorHelper.IsDurable(issueBehavior) && qty > 1 && !string.IsNullOrWhiteSpace(tag))
            {
                var location = ConditionLocations.ToolImporterGUI;
                List<ValidationError> errors = new List<ValidationError>();
                errors.Add(new ValidationError(-1, ValidationErrorTypes.InformationalWarning, FieldTypes.Quantity, $"{GUIStrings.QuantityAbbrv}={qty}/{GUIStrings.Tag}={tag}/{GUIStrings.IssueBehavior}={issueBehavior}", GUIStrings.TaggedDurableQuantityOfOneWarning));
                throw new ToolControlValidationException(location, errors);
            }

            return (metadataCount, actualQuantity);
        }
    }
}
