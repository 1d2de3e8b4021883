/*
 * Checks a batch of tool change updates against the device database and returns every error found
 * instead of throwing. For each update it loads the stored tool and then checks, in order, id
 * ranges, deactivation, pocket and compartment placement, quantity, kit contents and kit
 * membership. The compartment list, device location id and device location are loaded by the first
 * update that needs them, and later updates in the batch reuse them even if their device location
 * differs. Unknown compartments are added to that cached list as new Flex compartments, which
 * triggers device-level checks once after the loop.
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
using WcfLocationGetter = ToolControl.Database.Getters.WcfLocationGetter;
using WcfUnitGetter = ToolControl.Database.Getters.WcfUnitGetter;

namespace ToolControl.Database.Validators
{
    public static class WcfToolChangeUpdateValidator
    {
        /// <summary>
        /// The batch is enumerated more than once, because the kit-membership check searches the
        /// whole batch. A single update can add several errors.
        /// </summary>
        public static List<ValidationError> Validate(this IEnumerable<WcfToolChangeUpdate> updates, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
        {
            // Used for quantity checks. For example, 2.5m % 1 is 0.5, so the quantity counts as
            // fractional.
            const decimal decimalOne = 1;
            var wcfToolGetter = new Getters.WcfToolGetter(dbConnection, null, null);
            var wcfCompartmentGetter = new Getters.WcfCompartmentGetter(dbConnection, null, null);
            // Set only when a compartment is created on the fly, and then used to run the
            // post-loop device checks.
            var changedCompartment = false;
            // Cached and mutated across updates, so a compartment created for one update is seen
            // by the updates after it.
            List<WcfCompartment> wcfCompartments = null;
            int? deviceLocationId = null;
            WcfLocation deviceLocation = null;

            var rtn = new List<ValidationError>();
            foreach (var u in updates)
            {
                // Called before any update values are read, so every later check sees the cleaned
                // strings.
                u.NewToolMasterInfo?.CleanUpStringProperties();
                u.ToolChange?.CleanUpStringProperties();

                var oldTool = wcfToolGetter.GetByPrimaryKey(u.Id);
                WcfDefaultTool newTool = u.NewToolMasterInfo;
                // Null unless new master info is supplied. In that case getIssueBehavior loads it
                // from the master tool on first use.
                var issueBehavior = newTool?.IssueBehavior;

                // Nothing is known about this tool, so one InvalidField error is added and all
                // remaining checks are skipped. Ids below 100000 are logged as a warning.
                if (oldTool == null && u.NewToolMasterInfo == null && u.ToolChange == null)
                {
                    if (u.Id < 100000)
                        Log.Write(Log.Type.Warning, $"Local range tool id {u.Id} not found in database.  It's probably been sync'd to standard range by a service update");
                    else
                        Log.Write("Attempt to update a tool not in the device database. It's probably a phantom tool that will sort itself out shortly.");

                    rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.InvalidField, FieldTypes.ToolID, string.Empty));
                    continue;
                }
                
                // New tool with no stored record. Kits cannot be created, and an explicit id must
                // be 100000 or above. For example, id 500 fails, while -1 or 100000 pass.
                if (oldTool == null)
                {
                    if (getIssueBehavior()== IssueBehavior.Kit)
                        rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.BusinessRule, FieldTypes.IssueBehaviorType, getIssueBehavior().ToString(), "Cannot create new instance"));
                    if (u.Id != -1 && u.Id < 100000)
                        rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.IllegalValue, FieldTypes.ToolID, u.Id.ToString(), "New id in local range"));
                }

                // Only an explicit Deactivated = false passes. A null flag leaves the tool
                // deactivated, so the update is rejected.
                if (oldTool?.Deactivated == true)
                {
                    //  Cannot update deactivated tool unless reactivating
                    if (u.ToolChange?.Deactivated != false)
                        rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.BusinessRule, FieldTypes.DeactivatedFlag, string.Empty, "Cannot update deactivated tool."));
                }

                // The effective state is the update's flag, else the stored flag, else false. When
                // that state is deactivated, any pocket is an error: one in the change, one in the
                // pocket update, or the pocket of a stored tool that is still active. For example,
                // deactivating an active tool that sits in pocket 3 fails.
                if ((u.ToolChange?.Deactivated ?? oldTool?.Deactivated ?? false) && (u.ToolChange?.PocketID != null || u.PocketIdUpdate != null || (oldTool != null && !oldTool.Deactivated && oldTool.PocketID != null)))
                    rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.BusinessRule, FieldTypes.PocketID, u.ToolChange?.PocketID.ToString() ?? u.PocketIdUpdate?.ToString() ?? string.Empty, "Deactivated tool cannot be in a pocket."));
                
                if ((u.ToolChange?.Deactivated ?? oldTool?.Deactivated ?? false))
                {
                    if (u.CompartmentNumberUpdate != null)
                        rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.BusinessRule, FieldTypes.CompartmentNumber, $"#:{u.CompartmentNumberUpdate}", "Deactivated tool cannot be in a compartment."));
                    else if ((u.ToolChange?.Deactivated ?? false) && oldTool?.Deactivated == false)
                    {
                        WcfCompartment compartment = wcfCompartmentGetter.GetByToolId(u.Id);

                        if (compartment != null)
                            rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.BusinessRule, FieldTypes.CompartmentNumber, $"D:{compartment.LocationID}/#:{compartment.CompartmentNumber}", "Deactivated tool cannot be in a compartment."));
                    }
                }
                else if (u.CompartmentNumberUpdate != null)
                {
                    // The device location comes from the change, falling back to the stored tool.
                    // It is loaded once for the whole batch.
                    if (wcfCompartments == null)
                        wcfCompartments = wcfCompartmentGetter.FilterByDeviceLocation(u.ToolChange?.DeviceLocationID ?? oldTool.DeviceLocationID);

                    if (deviceLocationId == null)
                        deviceLocationId = u.ToolChange?.DeviceLocationID ?? oldTool.DeviceLocationID;

                    var currenCompartment = wcfCompartments.FirstOrDefault(c => c.CompartmentNumber == u.CompartmentNumberUpdate);

                    // This PLC uses compartments that don't have a sensor and aren't apparent until somebody tries to configure them.
                    if (currenCompartment == null && !WcfCompartment.IsCompartmentNumberFlexHub(u.CompartmentNumberUpdate.Value))
                    {
                        changedCompartment = true;
                        currenCompartment = new WcfCompartment(-1, deviceLocationId.Value, CompartmentTypes.Flex, u.CompartmentNumberUpdate.Value);
                        wcfCompartments.Add(currenCompartment);
                    }

                    // The checks run in order: the compartment is missing, the compartment is held
                    // by another tool, or this tool already holds a different compartment. Only
                    // the first that matches is reported.
                    if (currenCompartment == null)
                        rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.InvalidField, FieldTypes.CompartmentNumber, $"D:{deviceLocationId}/#:{u.CompartmentNumberUpdate}", "Compartment not configured on target device"));
                    else if (currenCompartment.ToolID != null && currenCompartment.ToolID != u.Id)
                        rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.InvalidTransaction, FieldTypes.CompartmentNumber, $"D:{deviceLocationId}/#:{u.CompartmentNumberUpdate}", $"Compartment configured for other tool. ToolID={currenCompartment.ToolID}"));
                    else if (wcfCompartments.FirstOrDefault(c => c.ToolID == u.Id && c.CompartmentNumber != u.CompartmentNumberUpdate) is {} reservedCompartment)
                        rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.IllegalValue, FieldTypes.CompartmentNumber, $"D:{deviceLocationId}/#:{u.CompartmentNumberUpdate}", $"Tool already associated with compartment {reservedCompartment.CompartmentNumber}"));
                    else
                    {
                        // A copy with this tool assigned is checked by the compartment validator
                        // without its tool check.
                        var updateComp = new WcfCompartment(currenCompartment.ID, currenCompartment.LocationID, currenCompartment.Type, currenCompartment.CompartmentNumber, u.Id);
                        var ccu = new WcfCompartmentUpdate(updateComp, false);
                        rtn.AddRange(new List<WcfCompartmentUpdate> { ccu }.ValidateWithoutToolCheck());
                    }
                }

                // QuantityChange takes precedence over ToolChange.Quantity.
                var qty = u.QuantityChange ?? u.ToolChange?.Quantity;
                if (qty != null)
                {
                    // The location is fetched at most once per batch. It reuses deviceLocationId
                    // if the compartment branch already set it.
                    if (deviceLocation == null)
                    {
                        if (deviceLocationId == null)
                            deviceLocationId = u.ToolChange?.DeviceLocationID ?? oldTool.DeviceLocationID;
                        deviceLocation = new WcfLocationGetter(dbConnection, null, null).GetByPrimaryKey(deviceLocationId.Value);
                    }

                    // This location type accepts only 0 or 1. For example, 2 or 0.5 fails.
                    if (deviceLocation?.LocationType == LocationTypes.TowerManualUnverified)
                    {
                        if (qty != 0 && qty != decimalOne)
                            rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.BusinessRule, FieldTypes.Quantity, qty.ToString(), "This device only supports qty of 0 or 1"));
                    }
                    else
                    {
                        // A fractional quantity is allowed only when the tool's unit has
                        // AllowDecimals true. A missing unit also fails.
                        if (qty % decimalOne != 0)
                        {
                            if (new WcfUnitGetter(dbConnection, null, null).GetByMasterToolId(u.ToolChange?.MasterToolID ?? oldTool.MasterToolID, udfCache)?.AllowDecimals != true)
                                rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.BusinessRule, FieldTypes.Quantity, qty.ToString(), "Non-integers are not allowed for this tool type"));
                        }
                        else if (qty != decimalOne && (getIssueBehavior()).IsDurable())
                            rtn.Add(new ValidationError(u.Id, ValidationErrorTypes.BusinessRule, FieldTypes.Quantity, qty.ToString(), "Can not change quantity of a durable"));
                    }
                }

                // Kit contents are checked against the change, or the stored tool if there is no
                // change, and against the effective issue behavior.
                if (u.KitTools != null)
                    rtn.AddRange(u.KitTools.Validate(u.ToolChange ?? oldTool, getIssueBehavior(), dbConnection, udfCache));

                if (u.ToolChange?.Deactivated == true)
                {
                    bool hasParent;
                    // The parent comes from the stored tool. For a new tool it comes from the
                    // change instead, which is logged as a warning.
                    if (oldTool != null)
                        hasParent = oldTool.ParentToolID != null;
                    else
                    {
                        Log.Write(Log.Type.Warning, "Unexpected case during deactivate: " + u.LogInfo());
                        hasParent = u.ToolChange.ParentToolID != null;
                    }

                    // Deactivating a kit member passes only if the same batch also deactivates the
                    // parent, or gives the parent a KitTools list that leaves this tool out.
                    if (hasParent && updates.FirstOrDefault(x => x.Id == u.ToolChange.ParentToolID && (x.ToolChange?.Deactivated == true || (x.KitTools != null && !x.KitTools.Any(kt => kt.Id == u.ToolChange.ID))))  == null)
                        rtn.Add(new ValidationError(u.ToolChange.ID, ValidationErrorTypes.BusinessRule, FieldTypes.DeactivatedFlag, u.ToolChange.ParentToolID.ToString(), $"{ToolControlSystem.LocalizedText.GUIStrings.MemberOfKit}"));
                }

                // A local function that captures this iteration's update and stored tool. The ??=
                // caches the result, so the master tool is read at most once per update.
                IssueBehavior getIssueBehavior()
                {
                    return issueBehavior ??= new Getters.WcfMasterToolGetter(dbConnection, udfCache, null, null).GetByPrimaryKey(u.ToolChange?.MasterToolID ?? oldTool.MasterToolID).IssueBehavior;
                }
            }

            if (changedCompartment)
            {
                // deviceLocationId is always set before changedCompartment becomes true, so it has
                // a value here.
                deviceLocation ??= new WcfLocationGetter(dbConnection, null, null).GetByPrimaryKey(deviceLocationId!.Value);
                // Creating compartments is allowed only on TowerManualUnverified devices. The
                // error is keyed by the location id, not a tool id.
                if (deviceLocation?.LocationType != LocationTypes.TowerManualUnverified)
                    rtn.Add(new ValidationError(deviceLocationId.Value, ValidationErrorTypes.IllegalValue, FieldTypes.CompartmentNumber, "", "Device does not support compartment creation"));

                // The overlap check covers the whole cached list, including created compartments,
                // but skips flex-hub numbers.
                WcfCompartmentValidator.ValidateRotaryTambourNoOverlap(wcfCompartments!.Where(c => !WcfCompartment.IsCompartmentNumberFlexHub(c.CompartmentNumber)).ToList(), rtn);
            }

            return rtn;
        }
    }
}
