/*
 * Checks a request to move a set of tools to a target device location and returns every problem
 * found as a ValidationError instead of stopping at the first one. Validate first loads the tools,
 * their master tools and the target device through getters on the one DbConnection, and loads the
 * issued tool ids only when issuing is restricted. It then runs separate checks in turn, each
 * adding to the same list. It branches on IsReleasing: releasing needs an org admin location,
 * tools already at the target device, durable tools and, unless AllowIssue is set, issued tools.
 * Otherwise each tool's current active location must be an org location.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using System.Data.Common;

using Database.Getters;
using ToolControlSystem.Interfaces;

namespace Database.Validators
{
  public static class WcfToolResponsibilityUpdateValidator
  {
    /// <summary>
    /// ToolIds should not be empty, because the device and admin location errors take the first id
    /// through First().
    /// </summary>
    public static List<ValidationError> Validate(this WcfToolResponsibilityUpdate update, DbConnection dbConnection, int targetDeviceLocationId, IUserDefinedFieldCacheProvider udfCache)
    {
      var errors = new List<ValidationError>();

      var locDb = new Database.Update.LocationDb(dbConnection, false);

      var locationGetter = new WcfLocationGetter(dbConnection);
      var toolGetter = new WcfToolGetter(dbConnection);
      // Ids with no tool row are dropped from tools. Checks over tools skip them, while checks
      // over update.ToolIds still see them.
      var tools = update.ToolIds.Select(id => toolGetter.GetByPrimaryKey(id)).Where(t => t != null).ToList();
      var targetDevice = new WcfDeviceGetter(dbConnection).GetByInventoryLocationId(targetDeviceLocationId);

      var masterToolGetter = new WcfMasterToolGetter(dbConnection, udfCache);
      // The lookup runs once per distinct master tool, so five tools that share two master tools
      // cause two lookups.
      var masterTools = tools.Select(t => t.MasterToolID).Distinct().Select(mt => masterToolGetter.GetByPrimaryKey(mt)).ToList();

      // This stays null when AllowIssue and AllowIssuedChild are both true. Its only readers sit
      // behind !AllowIssuedChild and !AllowIssue, so they never see null.
      List<int> issuedToolIds = null;
      if (!update.AllowIssue || !update.AllowIssuedChild)
      {
        var issuedToolGetter = new WcfIssuedToolGetter(dbConnection);
        issuedToolIds = issuedToolGetter.GetAll().Select(it => it.ToolId).ToList();
      }

      WcfToolsParentChildGetter kitGetter = new WcfToolsParentChildGetter(dbConnection);

      // Making a change
      var targetDeviceLocation = locationGetter.GetByPrimaryKey(targetDeviceLocationId);
      // The target must exist, have a device location type and be a valid tool home. Failing any
      // of these gives one error, not one per tool.
      if (targetDeviceLocation == null || !targetDeviceLocation.LocationType.IsDevice() || !targetDeviceLocation.LocationType.IsValidToolHome())
      {
        errors.Add(new ValidationError(update.ToolIds.First(), ValidationErrorTypes.NotFound, FieldTypes.ToolId, targetDeviceLocationId.ToString(), "Device location not found or not a device"));
      }

      // Cannot transfer tools that haven't been added to service
      errors.AddRange(
        update.ToolIds
          .Where(id => id < TableCreation.LOCAL_RESERVED_ID_LIMIT)
          .Select(id => new ValidationError(id, ValidationErrorTypes.NotFound, FieldTypes.ToolId, string.Empty, "Cannot transfer tool that hasn't been added to service")));

      // Duplicates
      errors.AddRange(
        update.ToolIds.GroupBy(u => u).Where(u => u.Count() > 1)
          .Select(u => new ValidationError(u.Key, ValidationErrorTypes.NotFound, FieldTypes.ToolId, update.AdminLocationId.ToString(), "Duplicate toolID updates")));

      // Tool cannot be a kit child
      errors.AddRange(
             tools.Where(t =>  t.ParentToolID != null)
                        .Select(t =>   new ValidationError(t.ID, ValidationErrorTypes.NotFound, FieldTypes.ToolId, t.ParentToolID.ToString(), "Tool cannot be a kit child")));
      // Tools placed in a pocket are rejected in the same way as kit children, using only the
      // tools that were found.
      errors.AddRange(
             tools.Where(t =>  t.PocketID != null)
                        .Select(t =>   new ValidationError(t.ID, ValidationErrorTypes.NotFound, FieldTypes.ToolId, t.PocketID.ToString(), "Tool cannot have a pocket")));



      // Tool cannot be in a locker compartment
      var compGetter = new WcfCompartmentGetter(dbConnection);
      // Only compartments of the target device count, so a tool held in a compartment of another
      // device is not flagged here.
      var compartments = compGetter.FilterByDeviceLocation(targetDeviceLocationId);

      // Tools are grouped by the compartment holding them. Tools with no compartment get a null
      // key and are filtered out, and each remaining tool gets its own error. For example, tool 7
      // in compartment 3 of device 12 gives "D:12/#:3".
      errors.AddRange(tools.GroupBy(t => compartments.FirstOrDefault(c => c.ToolID == t.ID))
                     .Where(x => x.Key != null)
                     .SelectMany(x => x.Select(t => new ValidationError(t.ID, ValidationErrorTypes.NotFound, FieldTypes.Compartment,
                        $"D:{targetDeviceLocationId}/#:{x.Key.CompartmentNumber}", "Tool cannot be assigned to a compartment"))));

      // Cannot transfer the tool chest
      errors.AddRange(
        update.ToolIds
              .Where(id => id == targetDevice?.ToolId)
              .Select(id => new ValidationError(id, ValidationErrorTypes.NotFound, FieldTypes.ToolId, targetDevice.SerialNumber, "Cannot modify the 'device tool'")));

      // Cannot transfer kits with issued children
      if (!update.AllowIssuedChild)
      {
        // For each requested id, this reads its kit rows and intersects their child ids with the
        // issued ids. Any overlap flags the whole kit.
        errors.AddRange(
          update.ToolIds.Where(id => kitGetter.FilterByParentId(id).Select(k => k.ChildId.Value).Intersect(issuedToolIds).Count() != 0)
                .Select(id => new ValidationError(id, ValidationErrorTypes.NotFound, FieldTypes.ToolId, string.Empty, "Kit must not have issued children prior to transfer to specified device")));
      }

      // Method-based restrictions
      if (update.IsReleasing)
      {
        // Check the admin location is an org (and allowed to release if thats what you are doing)
        if( LocationTypes.OrgLocation != locationGetter.GetByPrimaryKey(update.AdminLocationId)?.LocationType)
        {
          // A missing admin location gives a null type through ?., which differs from OrgLocation
          // and so also produces this error.
          errors.Add(new ValidationError(update.ToolIds.First(), ValidationErrorTypes.NotFound, FieldTypes.ToolId, update.AdminLocationId.ToString(), "Admin location not found or not an org location"));
        }

        // Tool must already be listed for that location
        errors.AddRange(
          update.ToolIds
            .Select(id => new { toolId = id, tool = tools.FirstOrDefault(t => t.ID == id) })
            .Where(x => x.tool?.DeviceLocationID != targetDeviceLocationId)
            .Select(x => new ValidationError(x.toolId, ValidationErrorTypes.NotFound, FieldTypes.ToolId, targetDeviceLocationId.ToString(), "Tool controlled by different device")));

        // You cannot move consumable releases between locations
        errors.AddRange(
        tools.Where(t => masterTools.FirstOrDefault(mt => mt.Id == t.MasterToolID && !mt.IssueBehavior.IsDurable()) != null)
             .Select(t => new ValidationError(t.ID, ValidationErrorTypes.NotFound, FieldTypes.ToolId, targetDeviceLocationId.ToString(), "Cannot transfer consumables")));
        // Tool must already be issued
        if (!update.AllowIssue)
        {
          // Every id not in the issued list fails here, including ids that had no tool row.
          errors.AddRange(
            update.ToolIds.Where(id => !issuedToolIds.Contains(id))
                  .Select(id => new ValidationError(id, ValidationErrorTypes.NotFound, FieldTypes.ToolId, string.Empty, "Tool must already be issued when transferring from this interface")));
        }
      }
      
      else
      {
        // Check that the current locations are all admin locations
        errors.AddRange(    
          update.ToolIds
                           .Select(id => new { toolId = id, loc = locationGetter.GetByPrimaryKey(tools.FirstOrDefault(t => t.ID == id)?.DeviceLocationID ?? -1) })
                           .Where( org => org.loc?.Deactivated == false && org.loc?.LocationType != LocationTypes.OrgLocation )
                           .Select( org => new ValidationError( org.toolId, ValidationErrorTypes.NotFound, FieldTypes.ToolId, org.loc?.Id.ToString(), "Cannot request tool from non-admin location" )) );
      }
      // In the non-releasing branch, a tool with no row looks up location -1. A null or
      // deactivated location fails the Deactivated == false test, so such tools add no error
      // there.
      return errors;
    }
  }
}
