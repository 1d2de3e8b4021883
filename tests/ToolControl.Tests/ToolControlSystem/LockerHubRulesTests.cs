using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.ToolControlSystem
{
    public class LockerHubRulesTests
    {
        //  A flow's "pending" text names the compartment: a hub door by its number, a tambour bin by its column sticker and shelf
        [Fact]
        public void CompartmentNumberToString_NamesHubDoorsAndTambourBins()
        {
            // A hub door number prints as itself.
            Assert.Equal("12", WcfCompartment.CompartmentNumberToString(12));
            // An encoded tambour address prints as its first three arguments joined by hyphens.
            int lower = WcfCompartment.EncodeTambourAddress(2, 7, 10, 8, false);
            int upper = WcfCompartment.EncodeTambourAddress(2, 7, 30, 8, false);
            Assert.Equal("2-7-10", WcfCompartment.CompartmentNumberToString(lower));
            // Two addresses that differ only in the third argument must still print differently.
            Assert.NotEqual(WcfCompartment.CompartmentNumberToString(lower), WcfCompartment.CompartmentNumberToString(upper));
        }

        //  The compartment editors offer only tools one door can hand out and take back: no counted stock; a kit not in a tambour bin
        [Fact]
        public void CompartmentCandidates_AreSingleItems()
        {
            Assert.True(IssueBehavior.Durable.ValidInLockerHubCompartment());
            Assert.False(IssueBehavior.Consumable.ValidInLockerHubCompartment());
            Assert.True(IssueBehavior.Kit.ValidInLockerHubCompartment());
            Assert.False(IssueBehavior.Kit.ValidInRotaryTambourBin());
            Assert.False(IssueBehavior.NonIssuable.ValidToIssueOrReturnFromRfidCabinet());
        }
    }
}
