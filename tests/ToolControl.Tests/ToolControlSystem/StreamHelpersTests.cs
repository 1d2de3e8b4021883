/*
 * Round-trips a list of issued tools through StreamHelpers.CreateStream and
 * StreamReceiver.ExtractData under each streaming option. The binary formatter is disabled on both
 * sides, so only GZip or plain JSON can be chosen. The service info sets the writing option and
 * the matching preferences set the reading side, so both get the same flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.ServiceInterface;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.ToolControlSystem
{
    public class StreamHelpersTests
    {
        [Theory]
        [InlineData(false, StreamHelpers.StreamingOptions.GZip)]
        [InlineData(true, StreamHelpers.StreamingOptions.JsonOnly)]
        public void DataSetComesBackWhole(bool disableGZip, StreamHelpers.StreamingOptions expected)
        {
            // Turning off GZip on both sides leaves JSON only. Leaving it on selects GZip.
            var serviceInfo = new WcfServiceInfo { DisableGZipStreaming = disableGZip, DisableBinaryFormatterStreaming = true };
            var servicePreferences = new ServicePreferences { DisableGZipStreaming = disableGZip, DisableBinaryFormatterStreaming = true };
            // The second tool leaves most fields at their defaults, so defaults and nulls have to
            // survive the trip as well.
            var issued = new List<WcfIssuedTool>
            {
                new WcfIssuedTool { ToolId = 7, EmployeeId = 3, IssueBehavior = IssueBehavior.Consumable, LocationId = 12, WorkOrder = "WO-1", IssuedTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), Quantity = 2.5m },
                new WcfIssuedTool { ToolId = 8, EmployeeId = 4, InTransit = true },
            };

            Assert.Equal(expected, StreamHelpers.GetStreamingOption(serviceInfo));
            var received = new StreamHelpers.StreamReceiver(servicePreferences).ExtractData<List<WcfIssuedTool>>(StreamHelpers.CreateStream(issued, serviceInfo));

            // Compares tuples of the fields set above, since tuples compare by value field by
            // field.
            Func<WcfIssuedTool, object> fields = i => (i.ToolId, i.EmployeeId, i.IssueBehavior, i.LocationId, i.WorkOrder, i.IssuedTime, i.InTransit, i.Quantity);
            Assert.Equal(issued.Select(fields), received.Select(fields));
        }
    }
}
