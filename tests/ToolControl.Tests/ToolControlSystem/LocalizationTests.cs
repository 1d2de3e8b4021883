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
        public void GuiStringIsReadFromTheEmbeddedResource()
        {
            Assert.Equal("Item not found", GUIStrings.ItemNotFound);
        }

        [Fact]
        public void PermissionsAreShownThroughTheLocalizedEnumConverter()
        {
            var required = new List<Permissions> { Permissions.DeviceAccess, Permissions.AccessDevice, Permissions.Diagnostics };

            ConditionInfo condition = required.GetInvalidPermissionsConditionInfo(ConditionLocations.ScreenObjectSelector);

            Assert.Equal(ConditionCodes.InvalidPermissions, condition.Condition);
            Assert.Equal("Required: Device access,Device access,Diagnostics", condition.Details);
        }

        [Fact]
        public void NotLocalizedFieldIsShownByItsName()
        {
            var error = new ValidationError(5, ValidationErrorTypes.Duplicate, FieldTypes.GeneralMember, "x");

            Assert.Equal("Not unique: x", error.TypeAndValueOnlyString());
            Assert.StartsWith("GeneralMember (x): Not unique", error.ToDisplayString());
        }

        [Fact]
        public void MassEditProhibitionReasonIsTurnedIntoText()
        {
            Assert.Equal("Tool instances: Must be empty", ChangeProhibitedReasons.MasterStillHasInstance.ToReasonString());
            Assert.Equal("Item not found", ChangeProhibitedReasons.ToolNotExists.ToReasonString());

            var refused = new MassEditItem<int>(ChangeProhibitedReasons.PickingUp);
            Assert.True(refused.IsUnsupportedRequest);
            Assert.Equal("Picking up", refused.ErrorType.ToReasonString());
        }

        [Fact]
        public void EveryMassEditProhibitionReasonHasAText()
        {
            foreach (ChangeProhibitedReasons reason in Enum.GetValues(typeof(ChangeProhibitedReasons)))
            {
                Assert.False(string.IsNullOrEmpty(reason.ToReasonString()), reason.ToString());
            }
        }
    }
}
