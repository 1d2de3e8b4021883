/*
 * Checks text shown to users. Permission lists go through the localized enum converter in English,
 * and a field with no localized name shows by its enum name. Every mass edit prohibition reason
 * must map to some text.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using Xunit;

namespace ToolControl.Tests.ToolControlSystem
{
    public class LocalizationTests
    {
        [Fact]
        public void PermissionsAreShownThroughTheLocalizedEnumConverter()
        {
            // DeviceAccess and AccessDevice both read as "Device access", and the details keep
            // both entries.
            var required = new List<Permissions> { Permissions.DeviceAccess, Permissions.AccessDevice, Permissions.Diagnostics };

            ConditionInfo condition = required.GetInvalidPermissionsConditionInfo(ConditionLocations.ScreenObjectSelector);

            Assert.Equal(ConditionCodes.InvalidPermissions, condition.Condition);
            // Names are joined with commas and no spaces, after "Required: ".
            Assert.Equal("Required: Device access,Device access,Diagnostics", condition.Details);
        }

        [Fact]
        public void NotLocalizedFieldIsShownByItsName()
        {
            var error = new ValidationError(5, ValidationErrorTypes.Duplicate, FieldTypes.GeneralMember, "x");

            // The type-and-value form leaves the field out entirely.
            Assert.Equal("Not unique: x", error.TypeAndValueOnlyString());
            Assert.StartsWith("GeneralMember (x): Not unique", error.ToDisplayString());
        }

        [Fact]
        public void EveryMassEditProhibitionReasonHasAText()
        {
            // Goes through every value of the enum, so a reason without text fails with its name
            // as the message.
            foreach (ChangeProhibitedReasons reason in Enum.GetValues(typeof(ChangeProhibitedReasons)))
            {
                Assert.False(string.IsNullOrEmpty(reason.ToReasonString()), reason.ToString());
            }
        }
    }
}
