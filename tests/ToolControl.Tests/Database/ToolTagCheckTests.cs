/*
 * Checks that tag and color-tag values stay unique between a device's tools and its locations.
 * Tool 10 holds tag "T-10" and color tag 255, and tool 11 is a second tool of the same master
 * tool. The tests try those values against other owners, at another location, and from the
 * location editor.
 */
using System;
using ToolControl.Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class ToolTagCheckTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public ToolTagCheckTests()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            mRig.AddTool(11, 10, IssueBehavior.Durable);
            mRig.Execute("INSERT INTO Tags (Tag, ToolID) VALUES ('T-10', 10); UPDATE Tools SET ColorTag = 255 WHERE ID = 10");
        }

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void ToolEditorRefusesATagOrColorTagAnotherToolHolds()
        {
            // The owner validating its own tag passes, so a tool's own row never counts as a
            // collision.
            Assert.True(WcfToolValidator.ValidateTag("T-10", 10, 2, mRig.Connection, false, out _));
            Assert.False(WcfToolValidator.ValidateTag("T-10", 11, 2, mRig.Connection, false, out ValidationError error));
            // The error names both the kind of owner that holds the tag and its id, here tool 10.
            Assert.Equal((TagCollisionTypes.Tool, 10), (error.TagCollisionType, error.UniqueOwnerId));

            Assert.True(WcfToolValidator.ValidateColorTag(255, 10, 2, mRig.Connection, false, out _));
            Assert.False(WcfToolValidator.ValidateColorTag(255, 11, 2, mRig.Connection, false, out error));
            Assert.Equal(FieldTypes.ColorIdTag, error.Field);
        }

        [Fact]
        public void DeviceOnlyCheckIgnoresTheTagsOfOtherDevices()
        {
            // With the last argument true and location 3, both checks pass even though tool 10
            // holds the values.
            Assert.True(WcfToolValidator.ValidateTag("T-10", 11, 3, mRig.Connection, true, out _));
            Assert.True(WcfToolValidator.ValidateColorTag(255, 11, 3, mRig.Connection, true, out _));
        }

        [Fact]
        public void LocationEditorRefusesATagAToolHolds_AndKeepsItsOwn()
        {
            // Location 2 takes tag "L-2", so the first check re-validates a tag it already owns.
            mRig.Execute("INSERT INTO Tags (Tag, LocationID) VALUES ('L-2', 2)");

            Assert.True(WcfLocationValidator.ValidateTag("L-2", 2, mRig.Connection, out _));
            // A location can't take a tag a tool holds; the error points at tool 10.
            Assert.False(WcfLocationValidator.ValidateTag("T-10", 2, mRig.Connection, out ValidationError error));
            Assert.Equal((TagCollisionTypes.Tool, 10), (error.TagCollisionType, error.UniqueOwnerId));
        }
    }
}
