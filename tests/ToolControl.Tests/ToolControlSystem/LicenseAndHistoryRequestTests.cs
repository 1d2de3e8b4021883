using System;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.ToolControlSystem
{
    public class LicenseAndHistoryRequestTests
    {
        //  LicenseCheck warns within 30 days of the licence's last day and refuses after it
        [Fact]
        public void DaysUntilExpiration_CountsWholeDays_NegativeOnceExpired()
        {
            var license = new LicenseInfo { ExpirationDate = new DateTime(2030, 1, 31) };
            Assert.Equal(30, license.DaysUntilExpiration(new DateTime(2030, 1, 1, 23, 59, 0)));
            Assert.Equal(0, license.DaysUntilExpiration(new DateTime(2030, 1, 31, 8, 0, 0)));
            Assert.Equal(-1, license.DaysUntilExpiration(new DateTime(2030, 2, 1)));
        }

        //  The history filter refuses a range that ends before it starts
        [Fact]
        public void EventStreamRequest_RefusesReversedRange()
        {
            var request = new WcfDbEventStreamRequest(new DateTime(2030, 1, 2), new DateTime(2030, 1, 9), 5, "en", "Normal");
            Assert.Empty(request.Validate());
            request.EndTime = new DateTime(2030, 1, 1);
            Assert.Single(request.Validate());
        }
    }
}
