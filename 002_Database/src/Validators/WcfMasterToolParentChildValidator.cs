/*
 * Checks the rows of a kit template, where each row links a parent master tool to a child master
 * tool. Each child is loaded from the database to check that its issue behavior is allowed for a
 * child and that its quantities fit that behavior. The rows are then grouped to reject a repeated
 * combination of parent, child and LocationGenericsId.
 */
using Database.Getters;
using Database.Validators;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfMasterToolParentChildValidator
    {
        public static List<ValidationError> Validate(this WcfMasterToolParentChild[] template, System.Data.Common.DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
        {
            var errors = new List<ValidationError>();

            var getter = new WcfMasterToolGetter(dbConnection, udfCache);
            // Select is lazy, and each of the two AddRange calls below enumerates it, so the child
            // lookup runs once per row in each pass.
            var masterTemplateTuples = template.Select(t => (t, masterChild: getter.GetByPrimaryKey(t.ChildId)));
            
            // Children whose issue behavior fails ValidToolChild get an error built by
            // WcfToolsParentChildValidator, keyed on the parent.
            errors.AddRange(masterTemplateTuples.Where(twc => !twc.masterChild.IssueBehavior.ValidToolChild()).Select(twc => WcfToolsParentChildValidator.CreateIssueBehaviorValidationError(twc.t.ParentId, twc.t.ChildId, twc.masterChild.IssueBehavior)));
            errors.AddRange(masterTemplateTuples.SelectMany(twc => ValidateQuantities(twc.t, twc.masterChild)));

            // The three nested groupings find rows that share a parent, a child and a
            // LocationGenericsId; GroupBy also groups null keys together.
            foreach (var masters in template.GroupBy(t => t.ParentId))
            {
                var parent = masters.Key;
                
                foreach (var children in masters.GroupBy(p => p.ChildId))
                {
                    var child = children.Key;

                    foreach (var fooTools in children.GroupBy(c => c.LocationGenericsId))
                    {
                        var genericId = fooTools.Key;

                        // For example, two rows with parent 5, child 8 and the same
                        // LocationGenericsId add one error keyed on 5, however many extra copies
                        // there are.
                        if (fooTools.Count() > 1)
                        {
                            errors.Add(new ValidationError(parent, ValidationErrorTypes.Type, FieldTypes.Unknown, $"{nameof(WcfMasterToolParentChild.ChildId)}={child}; {nameof(WcfMasterToolParentChild.LocationGenericsId)}={genericId};", $"{GUIStrings.MasterTool}:{GUIStrings.Kit}"));
                        }
                    }
                }                
            }

            return errors;
        }

        /// <summary>
        /// Quantity rules for one row: MinQuantity must be above zero, and a ReloadQuantity is only
        /// allowed for a non-durable child, where it must be at least MinQuantity.
        /// </summary>
        public static List<ValidationError> ValidateQuantities(this WcfMasterToolParentChild kitTemplateTool, WcfMasterTool childMaster)
        {
            var errors = new List<ValidationError>();

            if (kitTemplateTool.MinQuantity <= 0)
            {
                errors.Add(new ValidationError(kitTemplateTool.ParentId, ValidationErrorTypes.Match, FieldTypes.Quantity, kitTemplateTool.MinQuantity.ToString(), $"> 0"));
            }

            if (kitTemplateTool.ReloadQuantity != null)
            {
                if (childMaster.IssueBehavior.IsDurable())
                {
                    errors.Add(new ValidationError(kitTemplateTool.ParentId, ValidationErrorTypes.Match, FieldTypes.ReloadQuantity, childMaster.IssueBehavior.ToString(), null));
                }
                else if (kitTemplateTool.ReloadQuantity < kitTemplateTool.MinQuantity)
                {
                    // For example, MinQuantity 3 with ReloadQuantity 2 gives the value "2 < 3"; a
                    // ReloadQuantity of 3 passes.
                    errors.Add(new ValidationError(kitTemplateTool.ParentId, ValidationErrorTypes.Match, FieldTypes.ReloadQuantity, $"{kitTemplateTool.ReloadQuantity} < {kitTemplateTool.MinQuantity}", null));
                }
            }

            return errors;
        }
    }
}
