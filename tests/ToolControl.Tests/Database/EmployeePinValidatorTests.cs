using ToolControl.Database.Validators;
using ToolControlSystem.Enums;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class EmployeePinValidatorTests
    {
        //  A new PIN from the PIN pad is taken; a blank one or one with other than digits is refused
        [Fact]
        public void EnteredPin_MustBeGivenAndDigitsOnly()
        {
            Assert.Empty(WcfEmployeePinValidator.ValidateEnteredPin("4711", 3));
            // A lone space counts as blank (InvalidData), while a letter among digits is
            // InvalidFormat.
            Assert.Equal(ValidationErrorTypes.InvalidData, Assert.Single(WcfEmployeePinValidator.ValidateEnteredPin(" ", 3)).Type);
            Assert.Equal(ValidationErrorTypes.InvalidFormat, Assert.Single(WcfEmployeePinValidator.ValidateEnteredPin("47a1", 3)).Type);
        }
    }
}
