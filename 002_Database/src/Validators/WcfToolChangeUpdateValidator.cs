/*
 * Checks a batch of tool updates against the device database and collects every error instead of
 * stopping at the first one. Each update goes in turn through these checks: existence and create
 * rules, deactivation rules for pockets and compartments, compartment assignment, quantity, kit
 * membership, employee assignment and tool status. The compartment list, device location id and
 * location record are shared across the loop. Each is loaded from the first update that needs it
 * and reused for the rest of the batch. Compartments missing from that list are added as
 * placeholders. After the loop, if any were added, the device is checked for supporting
 * compartment creation and all compartments are checked for overlap.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database.Getters;

namespace Database.Validators
{
    public static class WcfToolChangeUpdateValidator
    {
        /// <summary>
        /// The updates sequence is enumerated by the main loop and again inside it when a kit
        /// member is deactivated. The sequence should therefore yield the same items each time.
        /// </summary>
        public static List<ValidationError> Validate(this IEnumerable<WcfToolChangeUpdate> updates, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
        {
            // This is fixed at 1, so the quantity checks compare against 1, and "%
            // quantityPerPuck" tests for a fractional part. For example, 2.5 % 1 = 0.5, which is
            // nonzero.
            int quantityPerPuck = 1;
            var validationErrors = new List<ValidationError>();

            var toolGetter = new WcfToolGetter(dbConnection);
            var compGetter = new WcfCompartmentGetter(dbConnection);
            // Set when a missing compartment gets a placeholder. It triggers the device and
            // overlap checks after the loop.
            bool dirtyComps = false;
            // Loaded from the first update that carries a compartment number. Every later update
            // in the batch is matched against this same list, and placeholders added to it stay
            // visible to those updates.
            List<WcfCompartment> compartments = null;
            // Set from the first update that needs a device location and never reset. The
            // compartment and quantity steps both read it.
            int? deviceLocationId = null;
            WcfLocation currentLocation = null;

            foreach (var u in updates)
            {
                u.NewToolMasterInfo?.CleanUpStringProperties();
                u.ToolChange?.CleanUpStringProperties();

                // A null result together with NewToolMasterInfo or ToolChange is treated as
                // creating a new tool.
                var oldTool = toolGetter.GetByPrimaryKey(u.Id);
                // Taken from the new master info when present. Otherwise GetIssueBehavior loads it
                // from the master tool and stores it back here, so the lookup happens at most once
                // per update.
                var issueBehavior = u.NewToolMasterInfo?.IssueBehavior;

                // An unknown id with nothing to create from is reported as NotFound. Only the log
                // message depends on whether the id falls in the local reserved range.
                if ((oldTool == null) && (u.NewToolMasterInfo == null) && (u.ToolChange == null))
                {
                    // may have been a valid tool that was sync'd when the update was sent - which is not a bad thing.
                    if (u.Id < TableCreation.LOCAL_RESERVED_ID_LIMIT)
                    {
                        Log.Write(Log.Type.Error, $"Local range tool id {u.Id} not found in database.  It's probably been sync'd to standard range by a service update");
                    }
                    else
                    {
                        Log.Write("Attempt to update a tool not in the device database. It's probably a phantom tool that will sort itself out shortly.");
                    }
                    validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.NotFound, FieldTypes.ToolId, string.Empty));
                }
                else
                {
                    if (oldTool == null)
                    {
                        // A create is refused when its issue behavior is Device.
                        if (GetIssueBehavior() == IssueBehavior.Device)
                        {
                            validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.ValueShouldNotChange, FieldTypes.IssueBehavior, GetIssueBehavior().ToString(), "Cannot create new instance"));
                        }
                        // An id of -1 skips the range check. Any other id for a new tool must be
                        // at or above LOCAL_RESERVED_ID_LIMIT.
                        if (u.Id != -1)
                        {
                            if (u.Id < TableCreation.LOCAL_RESERVED_ID_LIMIT)
                            {
                                validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.OutOfRange, FieldTypes.ToolId, u.Id.ToString(), "New id in local range"));
                            }
                        }
                    }

                    //Base validations for deactivated tools
                    if (oldTool?.Deactivated ?? false)
                    {
                        // A null ToolChange counts as true here. An already deactivated tool
                        // therefore passes only when ToolChange explicitly sets Deactivated to
                        // false.
                        if (u.ToolChange?.Deactivated ?? true)
                        {
                            validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.ValueShouldNotChange, FieldTypes.Deactivated, string.Empty, "Cannot update deactivated tool."));
                        }
                    }

                    // The effective deactivated state is the new value when ToolChange exists,
                    // otherwise the stored value. It is false for a create without a ToolChange.
                    if ((u.ToolChange?.Deactivated ?? oldTool?.Deactivated) ?? false)
                    {
                        // Do not allow an update to change or create a pocket.
                        if ((u.ToolChange?.PocketID != null) || (u.PocketIdUpdate != null) || !((oldTool == null) || oldTool.Deactivated || oldTool.PocketID == null))
                        {
                            validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.ValueShouldNotChange, FieldTypes.PocketId, u.ToolChange?.PocketID.ToString(), "Deactivated tool cannot be in a pocket."));
                        }
                    }

                    // Same condition as above. Here the compartment, rather than the pocket, is
                    // checked.
                    if ((u.ToolChange?.Deactivated ?? oldTool?.Deactivated) ?? false)
                    {
                        if (u.CompartmentNumberUpdate != null)
                        {
                            validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.ValueShouldNotChange, FieldTypes.CompartmentNumber, $"#:{u.CompartmentNumberUpdate}", "Deactivated tool cannot be in a compartment."));
                        }
                        else
                        {
                            if (u.ToolChange?.Deactivated ?? false)
                            {
                                // The stored compartment is looked up only on the change from
                                // active to deactivated. A tool that still holds a compartment
                                // must release it before it can be deactivated.
                                if (oldTool?.Deactivated == false)
                                {
                                    var existingComp = compGetter.GetByToolId(u.Id);
                                    if (existingComp != null)
                                    {
                                        validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.ValueShouldNotChange, FieldTypes.CompartmentNumber, $"D:{existingComp.LocationID}/#:{existingComp.CompartmentNumber}", "Deactivated tool cannot be in a compartment."));
                                    }
                                }
                            }
                        }
                    }
                    else if (u.CompartmentNumberUpdate != null)
                    {
                        if (compartments == null)
                        {
                            compartments = compGetter.FilterByDeviceLocation(u.ToolChange?.DeviceLocationID ?? oldTool.DeviceLocationID);
                        }
                        if (deviceLocationId == null)
                        {
                            deviceLocationId = u.ToolChange?.DeviceLocationID ?? oldTool.DeviceLocationID;
                        }
                        // Compartments are matched by number only, within the device list loaded
                        // for the batch.
                        var comp = compartments.FirstOrDefault(c => c.CompartmentNumber == u.CompartmentNumberUpdate);
                        if (comp == null)
                        {
                            // A missing flex hub number gets no placeholder and is reported as
                            // NotFound below. Any other missing number gets a
                            // RotaryTambour_Inventory placeholder with id -1.
                            if (!WcfCompartment.IsCompartmentNumberFlexHub(u.CompartmentNumberUpdate.Value))  // these might not get added
                            {
                                dirtyComps = true;
                                const int newCompId = -1;
                                comp = new WcfCompartment(newCompId, deviceLocationId.Value, CompartmentTypes.RotaryTambour_Inventory, u.CompartmentNumberUpdate.Value);
                                // Adding the placeholder to the shared list lets later updates in
                                // the batch find it. It is also included in the overlap check
                                // after the loop.
                                compartments.Add(comp); // needed for comp update validation to create comp
                            }
                        }
                        if (comp == null)
                        {
                            validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.NotFound, FieldTypes.CompartmentNumber, $"D:{deviceLocationId}/#:{u.CompartmentNumberUpdate}", "Compartment not configured on target device"));
                        }
                        else
                        {
                            // A compartment already holding a different tool cannot take this one.
                            // An empty compartment or one holding this same tool passes.
                            if ((comp.ToolID != null) && (comp.ToolID != u.Id))
                            {
                                validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.UnexpectedToolID, FieldTypes.CompartmentNumber, $"D:{deviceLocationId}/#:{u.CompartmentNumberUpdate}", $"Compartment configured for other tool. ToolID={comp.ToolID}"));
                            }
                            else
                            {
                                // A tool may sit in only one compartment of the list. For example,
                                // moving tool 7 to compartment 3 fails while 7 is still listed in
                                // compartment 5.
                                var existingComp = compartments.FirstOrDefault(c => (c.ToolID == u.Id) && (c.CompartmentNumber != u.CompartmentNumberUpdate));
                                if (existingComp != null)
                                {
                                    validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.OutOfRange, FieldTypes.CompartmentNumber, $"D:{deviceLocationId}/#:{u.CompartmentNumberUpdate}", $"Tool already associated with compartment {existingComp.CompartmentNumber}"));
                                }
                                else
                                {
                                    // A copy of the compartment with this tool assigned is
                                    // validated without the tool check. The ownership checks for
                                    // this tool were already made just above.
                                    var updateComp = new WcfCompartmentUpdate(new WcfCompartment(comp.ID, comp.LocationID, comp.Type, comp.CompartmentNumber, u.Id));
                                    validationErrors.AddRange(WcfCompartmentUpdateValidator.ValidateWithoutToolCheck(new List<WcfCompartmentUpdate>() { updateComp } ));
                                }
                            }
                        }
                    }

                    // QuantityChange takes precedence over ToolChange.Quantity. Quantity checks
                    // run only when one of them is set.
                    var updatedQuantity = u.QuantityChange ?? u.ToolChange?.Quantity;
                    if (updatedQuantity != null)
                    {
                        // The location record is loaded once per batch. It reuses the device
                        // location id set by the compartment step when there is one.
                        if (currentLocation == null)
                        {
                            if (deviceLocationId == null)
                            {
                                deviceLocationId = u.ToolChange?.DeviceLocationID ?? oldTool.DeviceLocationID;
                            }
                            currentLocation = new WcfLocationGetter(dbConnection).GetByPrimaryKey(deviceLocationId.Value);
                        }

                        // On locker hubs only 0 or quantityPerPuck (1) is accepted, e.g. 2 or 0.5
                        // fails.
                        if ((currentLocation != null) && (currentLocation.LocationType == LocationTypes.LockerHub))
                        {
                            if ((updatedQuantity != 0) && (updatedQuantity != quantityPerPuck))
                            {
                                validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.ValueShouldNotChange, FieldTypes.Quantity, updatedQuantity.ToString(), "This device only supports qty of 0 or 1"));
                            }
                        }
                        else if (updatedQuantity % quantityPerPuck != 0)
                        {
                            var unit = new WcfUnitGetter(dbConnection).GetByMasterToolId(u.ToolChange?.MasterToolID ?? oldTool.MasterToolID, udfCache: udfCache);
                            if (unit?.AllowDecimals != true)
                            {
                                validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.ValueShouldNotChange, FieldTypes.Quantity, updatedQuantity.ToString(), "Non-integers are not allowed for this tool type"));
                            }
                        }
                        else if ((updatedQuantity != quantityPerPuck) && GetIssueBehavior().IsDurable())
                        {
                            validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.ValueShouldNotChange, FieldTypes.Quantity, updatedQuantity.ToString(), "Can not change quantity of a durable"));
                        }
                    }

                    if (u.KitTools != null)
                    {
                        // Kit tools are checked against the ToolChange, or against the stored tool
                        // when there is no change.
                        validationErrors.AddRange(WcfToolsParentChildValidator.Validate(u.KitTools, (u.ToolChange ?? oldTool), GetIssueBehavior(), dbConnection, udfCache));
                    }

                    if ((u.ToolChange != null) && u.ToolChange.Deactivated)
                    {
                        bool hasParent;
                        // The stored tool's parent decides kit membership. When there is no stored
                        // tool, the parent given in ToolChange is used instead, and the case is
                        // logged.
                        if (oldTool != null)
                        {
                            hasParent = oldTool.ParentToolID != null;
                        }
                        else
                        {
                            Log.Write(Log.Type.Error, "Unexpected case during deactivate: " + u.LogInfo());
                            hasParent = u.ToolChange.ParentToolID != null;
                        }

                        // We were not the parent, so check to see if there are any kit members that are not being deactivated
                        if (hasParent &&  // not the parent
                            updates.FirstOrDefault(x => (x.Id == u.ToolChange.ParentToolID) && 
                                                        (((x.KitTools != null) && !x.KitTools.Any(kt => kt.Id == u.ToolChange.ID)) || 
                                                         ((x.ToolChange != null) && x.ToolChange.Deactivated))) == null)  
                        {
                            validationErrors.Add(new ValidationError(u.ToolChange.ID, ValidationErrorTypes.ValueShouldNotChange, FieldTypes.Deactivated, u.ToolChange.ParentToolID.ToString(), GUIStrings.MemberOfKit ?? ""));
                        }
                    }

                    // Tools with ids below LOCAL_RESERVED_ID_LIMIT cannot be assigned to
                    // employees.
                    if (u.Id < TableCreation.LOCAL_RESERVED_ID_LIMIT)
                    {
                        if (u.AssignedEmployeeAdds?.Length > 0)
                        {
                            validationErrors.Add(new ValidationError(u.Id, ValidationErrorTypes.OutOfRange, FieldTypes.ToolId, u.Id.ToString(), "toolid in local range does not support assigning to employee"));
                        }
                    }

                    if (u.ToolStatusChanges?.Length > 0)
                    {
                        // Only status changes that set a status are checked. Clearing changes are
                        // skipped.
                        validationErrors.AddRange(u.ToolStatusChanges.Where(tsc => !tsc.Clearing).SelectMany(tsc => WcfToolStatusValidator.Validate(tsc.ToolStatus)));
                    }
                }

                // This captures the current update, its stored tool and issueBehavior. The master
                // tool is queried only on the first call for each update.
                IssueBehavior GetIssueBehavior()
                {
                    if (issueBehavior == null)
                    {
                        var masterToolGetter = new WcfMasterToolGetter(dbConnection, udfCache);
                        issueBehavior = masterToolGetter.GetByPrimaryKey(u.ToolChange?.MasterToolID ?? oldTool.MasterToolID).IssueBehavior;
                    }
                    return issueBehavior.Value;
                }
            }

            //Add in an error for compartments that are invalid to the device
            if (dirtyComps)
            {
                // The location may still be unloaded if no update in the batch changed a quantity.
                if (currentLocation == null)
                {
                    currentLocation = new WcfLocationGetter(dbConnection).GetByPrimaryKey(deviceLocationId.Value);
                }
                // Compartment creation is allowed only on a locker hub. A location that cannot be
                // found is also reported.
                if ((currentLocation == null) || (currentLocation.LocationType != LocationTypes.LockerHub))
                {
                    validationErrors.Add(new ValidationError(deviceLocationId.Value, ValidationErrorTypes.OutOfRange, FieldTypes.CompartmentNumber, "", "Device does not support compartment creation"));
                }

                // Validate as if it were a single update with the existing compartments, skipping flex hub compartments
                WcfCompartmentValidator.ValidateRotaryTambourNoOverlap(compartments.Where(c => !WcfCompartment.IsCompartmentNumberFlexHub(c.CompartmentNumber)).ToList(), validationErrors);
            }

            return validationErrors;
        }
    }
}
