/*
 * Checks that a stream request with a forward time range validates with no errors, and returns
 * exactly one error once its end is moved before its start.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.ToolControlSystem
{
    public class LicenseAndHistoryRequestTests
    {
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
