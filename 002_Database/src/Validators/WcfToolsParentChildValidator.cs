/*
 * Checks the child rows of a kit and returns the problems as a list of ValidationErrors. A parent
 * whose issue behavior is not Kit passes only when it has no child rows. The rows are then checked
 * for duplicates and for carrying some child reference. Each child tool that can be resolved is
 * checked for a valid child issue behavior, the parent's device location, active status, having no
 * pocket, and not already belonging to another kit. Master tool data comes from a primary key
 * cache built once. All parent-child rows are loaded only when an existing child needs the kit
 * membership check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using Database.Update;
using ToolControlSystem.LocalizedText;

namespace Database.Validators
{
  public static class WcfToolsParentChildValidator
  {
    public static List<ValidationError> Validate(this WcfToolsParentChild[] parentChilds, WcfTool parentTool, 
      IssueBehavior parentIssueBehavior, DbConnection dbConnection, ToolControlSystem.Interfaces.IUserDefinedFieldCacheProvider udfCache)
    {
      List<ValidationError> errors = new List<ValidationError>();

      var toolGetter = new Getters.WcfToolGetter(dbConnection);

      // A non-kit parent that has children gets this error, and checking continues, so the same
      // rows can also collect the per-child errors below.
      if (parentIssueBehavior != IssueBehavior.Kit)
      {
        // Should be no child tools here:
        if (parentChilds.Count() == 0)
          return new List<ValidationError>();
        else 
          errors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.NotFound, FieldTypes.ToolId, parentIssueBehavior.ToString(), $"{GUIStrings.Kit} {GUIStrings.IssueBehavior}: {GUIStrings.Invalid}"));
      }
      // The whole rows are compared through Distinct, so this result depends on how
      // WcfToolsParentChild defines equality.
      if (parentChilds.Distinct().Count() != parentChilds.Count())
      {
        // Duplicates
        errors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.NotFound, FieldTypes.ToolId, string.Empty, $"{GUIStrings.Kit} {GUIStrings.ToolID}: {GUIStrings.NotUnique}"));
      }

      // This adds a single error however many rows lack all three references.
      if(parentChilds.Any(kt => kt.NewChildTool == null && kt.ChildId == null && kt.ChildMasterId == null ))
        errors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.NotFound, FieldTypes.ToolId, string.Empty, "ParentChild updates must contain either NewChildTool, ChildId or ChildMasterId"));


      List<WcfToolsParentChild> cachedParentChilds = null;
      // The cache is built once before the loop, so each child's master tool lookup needs no extra
      // query.
      var masterToolCache = new Getters.WcfMasterToolGetter(dbConnection, udfCache).GetPrimaryKeyCache();

      foreach ( var kitTool in parentChilds )
      {
        // ToolChange of a new child takes precedence over ChildId. A row carrying only
        // ChildMasterId resolves to null and skips every per-child check.
        WcfTool childTool = kitTool.NewChildTool?.ToolChange ?? (kitTool.ChildId.HasValue ? toolGetter.GetByPrimaryKey(kitTool.ChildId.Value) : null);
        if ( childTool != null )
        { 
          //If this is a new child tool, check for new issue behavior and use this over the cached value - otherwise use the cached value
          IssueBehavior issueBehavior = kitTool.NewChildTool?.NewToolMasterInfo?.IssueBehavior ?? masterToolCache.Get( childTool.MasterToolID ).IssueBehavior;

          // The behavior comes from the new master info when given, and otherwise from the cached
          // master tool.
          if ( !issueBehavior.ValidToolChild() )
          {
            errors.Add( CreateIssueBehaviorValidationError( kitTool.ParentId, kitTool.ChildId, issueBehavior ) );
          }

          // For a new child this is the ID on ToolChange, which is used in the error texts below.
          int childID = childTool.ID;

          // check master ownership
          if (parentTool.DeviceLocationID != childTool.DeviceLocationID)
            errors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.NotFound, FieldTypes.OrganizationID, string.Format("{0} <> {1}", parentTool.DeviceLocationID, childTool.DeviceLocationID), childID.ToString()));
          if (childTool.Deactivated)
            errors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.NotFound, FieldTypes.Deactivated, string.Empty, string.Format("{0} {1}: {2}", GUIStrings.Kit, GUIStrings.Tool, childID)));
          if (childTool.PocketID != null)
            errors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.NotFound, FieldTypes.ToolId, string.Empty, string.Format("{0}: {1}", GUIStrings.KitToolHasPocket, childID)));


          // check that it isn't already in a kit
          if (kitTool.NewChildTool == null && kitTool.ChildId != null)
          {
            // The rows are loaded on the first existing child that needs them and reused for the
            // rest of the loop.
            if (cachedParentChilds == null)
              cachedParentChilds = new Getters.WcfToolsParentChildGetter(dbConnection).GetAll();
            // Rows under this same parent are ignored, so saving an existing kit again does not
            // flag its own children.
            if (cachedParentChilds.Any(x => x.ParentId != parentTool.ID && x.ChildId == childID))
              errors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.NotFound, FieldTypes.ToolId, string.Empty, string.Format("{0}: {1}", GUIStrings.ToolAlreadyInKit, childID)));
          }
        }
      }
      
      return errors;
    }

    /// <summary>
    /// A null childId, as for a new child, shows GUIStrings.New in place of an id.
    /// </summary>
    public static ValidationError CreateIssueBehaviorValidationError( int parentId, int? childId, IssueBehavior issueBehavior)
    {
      return new ValidationError(parentId, ValidationErrorTypes.NotFound, FieldTypes.IssueBehavior, (childId?.ToString()) ?? GUIStrings.New, $"{GUIStrings.IssueBehavior}: {issueBehavior}");
    }
  }
}
