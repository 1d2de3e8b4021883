/*
 * Validates device hardware records, from battery readings to rotary tambour bin layouts,
 * compartment contents, pockets and default tools. Most validators return a list of
 * ValidationError that is empty when nothing is wrong. The serial number check returns one error
 * or null instead, and the tambour overlap check appends to a list the caller passes in.
 * Compartment updates are judged as a batch: ValidateWithoutToolCheck finds clashes within the
 * batch, and Validate then looks up each tool and the compartment now holding it. Validate uses
 * the batch itself to let a tool move between compartments that are updated together.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Validators
{
    public static class WcfBatteryValidator
    {
        private static readonly DateTime mFirstManufacturingDate = new DateTime(2000, 1, 1);

        /// <summary>
        /// What a battery reports is only kept when it reads sensibly: a serial number, a slot, counts not negative, dates that happened
        /// </summary>
        public static List<ValidationError> Validate(WcfBattery battery)
        {
            var errors = new List<ValidationError>();
            var serialError = ValidateSerialNumber(battery.SerialNumber);
            if (serialError != null)
            {
                errors.Add(serialError);
            }
            // Slot must be 1 or more; the slot is also the id every battery error is filed under.
            if (battery.Slot <= 0)
            {
                errors.Add(new ValidationError(battery.Slot, ValidationErrorTypes.IllegalValue, FieldTypes.Slot, battery.Slot.ToString()));
            }
            // The helper returns the errors to add instead of appending them; the member name goes
            // with each check.
            errors.AddRange(ValidationHelper.CheckForNegative(battery.ChargeLevel, battery.Slot, FieldTypes.Quantity, nameof(battery.ChargeLevel)));
            errors.AddRange(ValidationHelper.CheckForNegative(battery.ChargeCapacity, battery.Slot, FieldTypes.Quantity, nameof(battery.ChargeCapacity)));
            // Both bounds are inclusive, the upper one being the current UTC time; a rejected date
            // is reported in round-trip "o" format.
            if (battery.ManufacturingDate < mFirstManufacturingDate || battery.ManufacturingDate > DateTime.UtcNow)
            {
                errors.Add(new ValidationError(battery.Slot, ValidationErrorTypes.IllegalValue, FieldTypes.ManufacturingDate, battery.ManufacturingDate.ToString("o")));
            }
            if (battery.LastUpdatedTime < mFirstManufacturingDate)
            {
                errors.Add(new ValidationError(battery.Slot, ValidationErrorTypes.IllegalValue, FieldTypes.LastUpdated, battery.LastUpdatedTime.ToString("o")));
            }
            return errors;
        }

        /// <summary>
        /// Null when the serial number can be a battery's (1 to 15 letters and digits)
        /// </summary>
        public static ValidationError ValidateSerialNumber(string serialNumber)
        {
            // "AB12" passes, while "AB-12", a 16-character value, null or empty fail;
            // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII.
            if (string.IsNullOrEmpty(serialNumber) || serialNumber.Length > 15 || !serialNumber.All(char.IsLetterOrDigit))
            {
                // Filed under -1 because a lone serial number has no slot; null is reported as an
                // empty string.
                return new ValidationError(-1, ValidationErrorTypes.InvalidFormat, FieldTypes.SerialNumber, serialNumber ?? string.Empty);
            }
            return null;
        }
    }

    public static class WcfCompartmentValidator
    {
        /// <summary>
        /// Adds an error for each rotary tambour bin that shares shelf height with another bin of the same column
        /// </summary>
        public static void ValidateRotaryTambourNoOverlap(List<WcfCompartment> tambourCompartments, List<ValidationError> errors)
        {
            // Decodes each compartment number once and keeps it paired with its compartment for
            // the error.
            var bins = tambourCompartments.Select(c => (Compartment: c, Address: WcfCompartment.DecodeTambourAddress(c.CompartmentNumber))).ToList();
            // Only bins of the same stack and column are compared.
            foreach (var column in bins.GroupBy(b => (b.Address.stack, b.Address.column)))
            {
                // After sorting by shelf height, each bin is compared with the one just below: a
                // bin at height 2 with bin height 3 fills 2 to 4, so a next bin at 4 overlaps (4 <
                // 5) while one at 5 does not.
                var ordered = column.OrderBy(b => b.Address.shelfHeight).ToList();
                for (int i = 1; i < ordered.Count; i++)
                {
                    var below = ordered[i - 1].Address;
                    if (ordered[i].Address.shelfHeight < below.shelfHeight + below.binHeight)
                    {
                        // Filed under the upper bin's ID, naming the lower bin in the message.
                        errors.Add(new ValidationError(ordered[i].Compartment.ID, ValidationErrorTypes.IllegalValue, FieldTypes.CompartmentNumber,
                            ordered[i].Compartment.CompartmentNumber.ToString(), $"Overlaps bin {ordered[i - 1].Compartment.CompartmentNumber}"));
                    }
                }
            }
        }

        /// <summary>
        /// The rotary tambour's stacks: stack 0 holds the odd columns, stacks 1 to 3 eight columns each
        /// </summary>
        public static IEnumerable<int> GetValidStackAddressesForRotaryTambour()
        {
            return Enumerable.Range(0, 4);
        }

        public static IEnumerable<int> GetValidColumnsForRotaryTambourStackAddress(int stackAddress)
        {
            // Stack 0 gets nine columns, 1 to 3 and 10 to 15; any other address, even one outside
            // 0 to 3, gets 1 to 8.
            return stackAddress == 0 ? new[] { 1, 2, 3, 10, 11, 12, 13, 14, 15 } : Enumerable.Range(1, 8);
        }

        /// <summary>
        /// An extra large bin in column 1 reaches through to column 5 (middle divider removed): only the eight-column stacks
        /// </summary>
        public static bool RotaryTambourStackAddressSupportsExtraLargeBins(int stackAddress)
        {
            return stackAddress != 0 && GetValidStackAddressesForRotaryTambour().Contains(stackAddress);
        }
    }

    public static class WcfCompartmentUpdateValidator
    {
        /// <summary>
        /// The rules of ValidateWithoutToolCheck, and each tool put in a compartment exists, is active and is in no other compartment
        /// </summary>
        public static List<ValidationError> Validate(List<WcfCompartmentUpdate> updates, DbConnection dbConnection)
        {
            var errors = updates.ValidateWithoutToolCheck();
            var getter = new Getters.WcfCompartmentGetter(dbConnection);
            var toolGetter = new Getters.WcfToolGetter(dbConnection);
            foreach (var update in updates.Where(u => !u.IsDeleting && u.ToolID.HasValue))
            {
                var tool = toolGetter.GetByPrimaryKey(update.ToolID.Value);
                // An unknown tool skips the remaining checks, which all need the tool.
                if (tool == null)
                {
                    errors.Add(new ValidationError(update.ID, ValidationErrorTypes.ExpectedRecordNotFound, FieldTypes.ToolId, update.ToolID.ToString()));
                    continue;
                }
                if (tool.Deactivated)
                {
                    errors.Add(new ValidationError(update.ID, ValidationErrorTypes.BusinessRule, FieldTypes.ToolId, update.ToolID.ToString(), "Deactivated tool cannot be in a compartment."));
                }
                var holder = getter.GetByToolId(update.ToolID.Value);
                // No error when the tool already sits in this very compartment, or when the
                // compartment holding it is itself in this batch, so a tool can move between two
                // compartments updated together. If that other update still keeps the same tool,
                // the duplicate-tool check in ValidateWithoutToolCheck reports it.
                if (holder != null && !(holder.LocationID == update.LocationID && holder.CompartmentNumber == update.CompartmentNumber)
                    && !updates.Any(u => u.LocationID == holder.LocationID && u.CompartmentNumber == holder.CompartmentNumber))
                {
                    errors.Add(new ValidationError(update.ID, FieldTypes.ToolId, holder.ID, update.ToolID.ToString(), $"Tool already in compartment {holder.CompartmentNumber}"));
                }
            }
            return errors;
        }

        /// <summary>
        /// Each compartment of a device once, with a number, and a tool in one compartment at most
        /// </summary>
        public static List<ValidationError> ValidateWithoutToolCheck(this List<WcfCompartmentUpdate> updates)
        {
            var errors = new List<ValidationError>();
            // Only negative numbers fail; compartment 0 passes.
            foreach (var update in updates.Where(u => u.CompartmentNumber < 0))
            {
                errors.Add(new ValidationError(update.ID, ValidationErrorTypes.IllegalValue, FieldTypes.CompartmentNumber, update.CompartmentNumber.ToString()));
            }
            // Compartments are keyed by location and number, deletions included, and each repeated
            // key gives one NotUnique error filed under the first update's ID: two updates for
            // location 5, compartment 3 give one error, not two.
            foreach (var duplicate in updates.GroupBy(u => (u.LocationID, u.CompartmentNumber)).Where(g => g.Count() > 1))
            {
                errors.Add(new ValidationError(duplicate.First().ID, ValidationErrorTypes.NotUnique, FieldTypes.CompartmentNumber, duplicate.Key.CompartmentNumber.ToString()));
            }
            // Only updates that keep a tool count, so one deleting and one kept update may name
            // the same tool.
            foreach (var duplicate in updates.Where(u => !u.IsDeleting && u.ToolID.HasValue).GroupBy(u => u.ToolID).Where(g => g.Count() > 1))
            {
                errors.Add(new ValidationError(duplicate.First().ID, ValidationErrorTypes.NotUnique, FieldTypes.ToolId, duplicate.Key.ToString()));
            }
            return errors;
        }
    }

    public static class WcfRoiValidator
    {
        public static List<ValidationError> Validate(WcfRoi roi)
        {
            var errors = new List<ValidationError>();
            // X and Y may be zero, but width and height must be positive; any failure gives one
            // error carrying roi.LogInfo().
            if (roi.X < 0 || roi.Y < 0 || roi.Width <= 0 || roi.Height <= 0)
            {
                errors.Add(new ValidationError(roi.ID, ValidationErrorTypes.IllegalValue, FieldTypes.GeneralMember, roi.LogInfo()));
            }
            return errors;
        }
    }

    public static class WcfPocketValidator
    {
        /// <summary>
        /// Inclusive: -10 and 10 pass, -11 and 11 fail.
        /// </summary>
        public const int MIN_TOLERANCE = -10;
        public const int MAX_TOLERANCE = 10;

        /// <summary>
        /// A tolerance in range, and the device and master tool it refers to
        /// </summary>
        public static List<ValidationError> Validate(WcfPocket pocket, DbConnection dbConnection, bool useDbIdentity)
        {
            var errors = new List<ValidationError>();
            if (pocket.Tolerance < MIN_TOLERANCE || pocket.Tolerance > MAX_TOLERANCE)
            {
                errors.Add(new ValidationError(pocket.ID, ValidationErrorTypes.IllegalValue, FieldTypes.Tolerance, pocket.Tolerance.ToString()));
            }
            ValidationHelper.CheckExists(errors, dbConnection, "Locations", pocket.LocationID, pocket.ID, FieldTypes.LocationId);
            ValidationHelper.CheckExists(errors, dbConnection, "MasterTools", pocket.MasterToolID, pocket.ID, FieldTypes.MasterToolId);
            return errors;
        }
    }

    public static class WcfDefaultToolValidator
    {
        /// <summary>
        /// A part number and description, the master tool it makes, and one service default tool per part number and issue behavior
        /// </summary>
        public static List<ValidationError> Validate(WcfDefaultTool defaultTool, DbConnection dbConnection, bool isServiceDb)
        {
            var errors = new List<ValidationError>();
            ValidationHelper.CheckNotBlank(errors, defaultTool.PartNumber, defaultTool.Id, FieldTypes.PartNumber);
            ValidationHelper.CheckNotBlank(errors, defaultTool.Description, defaultTool.Id, FieldTypes.Description);
            ValidationHelper.CheckExists(errors, dbConnection, "MasterTools", defaultTool.MasterIdDefault, defaultTool.Id, FieldTypes.MasterToolId);
            // Part number clashes are looked for when the Id is at or above
            // LOCAL_RESERVED_ID_LIMIT or on the service database; a local default tool below the
            // limit skips this check.
            if (defaultTool.Id >= TableCreation.LOCAL_RESERVED_ID_LIMIT || isServiceDb)
            {
                // The extra condition asks CheckUnique to compare only rows with the same
                // IssueBehavior value (the enum cast to int) and IDs at or above the limit, so the
                // same part number may appear under another issue behavior.
                ValidationHelper.CheckUnique(errors, dbConnection, "DefaultTools", "PartNumber", defaultTool.PartNumber, defaultTool.Id, FieldTypes.PartNumber,
                    extraCondition: $"IssueBehavior = {(int)defaultTool.IssueBehavior} AND ID >= {TableCreation.LOCAL_RESERVED_ID_LIMIT}");
            }
            return errors;
        }
    }
}
