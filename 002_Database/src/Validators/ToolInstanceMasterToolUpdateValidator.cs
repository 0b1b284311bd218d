/*
 * Checks whether a tool instance may be moved to a different master tool. It loads the tool, its
 * current master tool and the requested one. It then reports a missing or deactivated target, a
 * deactivated tool, issue behaviors that do not allow a swap, and a change away from kit behavior
 * while the tool still has children. All failures are collected into one list.
 */
using Database.Getters;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace Database.Validators
{
    public static class ToolInstanceMasterToolUpdateValidator
    {
        public static List<ValidationError> Validate(int toolId, int newMasterToolId, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
        {
            var errors = new List<ValidationError>();

            // toolId is expected to exist: the tool and its current master tool are used directly,
            // without null checks.
            var tool = new WcfToolGetter(dbConnection).GetByPrimaryKey(toolId);
            var masterToolGetter = new WcfMasterToolGetter(dbConnection, udfCache);
            var oldMasterTool = masterToolGetter.GetByPrimaryKey(tool.MasterToolID);
            var newMasterTool = masterToolGetter.GetByPrimaryKey(newMasterToolId);

            // A missing target master tool yields a single error. Every other check needs the
            // target's fields and is skipped.
            if (newMasterTool == null)
            {
                errors.Add(new ValidationError(newMasterToolId, ValidationErrorTypes.ItemCannotBeAdded, FieldTypes.Tool, newMasterToolId.ToString()));
            }
            else
            {
                if (newMasterTool.Deactivated)
                {
                    errors.Add(new ValidationError(newMasterTool.Id, ValidationErrorTypes.InvalidValue, FieldTypes.Tool, GUIStrings.Deactivated));
                }
                if (tool.Deactivated)
                {
                    errors.Add(new ValidationError(tool.ID, ValidationErrorTypes.InvalidValue, FieldTypes.SerialNumber, GUIStrings.Deactivated));
                }

                // Both the old and the new issue behavior must allow a swap. Each one that fails
                // adds its own error, keyed to that master tool and showing "old => new".
                if (!oldMasterTool.IssueBehavior.ValidToSwapForToolInstance())
                {
                    errors.Add(new ValidationError(oldMasterTool.Id, ValidationErrorTypes.ImproperInvocation, FieldTypes.IssueBehavior, $"{oldMasterTool.IssueBehavior} => {newMasterTool.IssueBehavior}"));
                }
                if (!newMasterTool.IssueBehavior.ValidToSwapForToolInstance())
                {
                    errors.Add(new ValidationError(newMasterTool.Id, ValidationErrorTypes.ImproperInvocation, FieldTypes.IssueBehavior, $"{oldMasterTool.IssueBehavior} => {newMasterTool.IssueBehavior}"));
                }
                // Moving from kit to non-kit is blocked while any tool lists this tool as its
                // parent. A move from kit to kit is not checked here.
                if (oldMasterTool.IssueBehavior == IssueBehavior.Kit && newMasterTool.IssueBehavior != IssueBehavior.Kit)
                {
                    var tools = new WcfToolsParentChildGetter(dbConnection).FilterByParentId(tool.ID);
                    if (tools.Count() > 0)
                    {
                        errors.Add(new ValidationError(newMasterTool.Id, ValidationErrorTypes.ImproperInvocation, FieldTypes.IssueBehavior, newMasterTool.IssueBehavior.ToString(), GUIStrings.ToolsInThisKit));
                    }
                }
            }

            return errors;
        }
    }
}
