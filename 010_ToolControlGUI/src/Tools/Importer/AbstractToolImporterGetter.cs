/*
 * Resolves a name read from one cell of an imported row to the id of an existing item, or creates
 * the item when no display name matches. Before creating, it can show a prompt whose options are
 * "create all" and "create this one". After the prompt, the canAdd flag alone decides whether the
 * item is created or a validation error is thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared.Importers;

namespace ToolControlGUI.Tools.Importer
{
    class AbstractToolImporterGetter : AbstractImporterGetter
    {
        /// <summary>
        /// When true, no call ever shows the create prompt, whatever the caller passes as
        /// skipPrompt.
        /// </summary>
        protected readonly bool mCreateWithoutPrompts;

        protected AbstractToolImporterGetter(IDisplayManagerInfo info, bool createWithoutPrompts = false) : base(info)
        {
            this.mCreateWithoutPrompts = createWithoutPrompts;
        }

        /// <summary>
        /// Returns null when the column is unmapped (negative index) or the cell is blank. A
        /// created item is appended to existingItems, so later rows with the same name find it and
        /// get the same id.
        /// </summary>
        protected int? GetWithCreatePrompt<T>(DataRow row, int columnIndex, List<T> existingItems, bool skipPrompt, string itemLabel, Action createAllAction, bool canAdd, Func<string, T> createAction, ConditionLocations conditionLocation) where T : IScreenObject
        {
            if (columnIndex < 0) {
                return null;
            }
            string itemName = ImporterHelpers.GetString(row, columnIndex);
            if (string.IsNullOrWhiteSpace(itemName)) {
                return null;
            }
            T item = existingItems.GetByDisplayName(itemName);
            if (item == null) {
                // The prompt needs both the per-call skipPrompt and the instance flag to be false.
                // Its outcome does not change the branch below, which depends only on canAdd.
                if (!skipPrompt && !mCreateWithoutPrompts) {
                    CreatePromptAllOrSingle(itemLabel, itemName, createAllAction, null, conditionLocation);
                }
                if (canAdd) {
                    item = createAction(itemName);
                    existingItems.Add(item);
                } else {
                    throw new ToolControlValidationException(conditionLocation,
                        new List<ValidationError>() { new ValidationError(-1, ValidationErrorTypes.ItemNotFound,
                            FieldTypes.String, itemName, $"{GUIStrings.Create}: {itemName}") }
                    );
                }
            }
            return item.Id;
        }

        /// <summary>
        /// The "create this one" option is built here, but GetWithCreatePrompt passes null for its
        /// action, so only the "create all" option has an action there.
        /// </summary>
        protected void CreatePromptAllOrSingle(string itemLabel, string newItem, Action createAll, Action createThisOne, ConditionLocations conditionLocation)
        {
            CreatePromptAndWaitForResult($"{itemLabel}: {GUIStrings.ItemNotFound}",
                new List<(string, Action)> {
                    ($"{GUIStrings.Create}: {GUIStrings.All}", createAll),
                    ($"{GUIStrings.Create}{Environment.NewLine}{newItem}", createThisOne)
                }, conditionLocation);
        }

    }
}
