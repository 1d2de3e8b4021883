/*
 * Checks the LocationTreeDb queries on small trees built under root location 1. These are the
 * delivery picker tree, descendant checks, location paths, the nearest admin ancestor and the tree
 * offered for a move. The tests also cover the generics offered to a location template, and the
 * configuration a location takes from the nearest ancestor that has one.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class LocationTreeDisplayTests : System.IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig();

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void DeliveryPickerTreeHoldsOrganisationAndLockerHubs()
        {
            mRig.AddLocation(10, LocationTypes.OrgLocation, 1);
            mRig.AddLocation(11, LocationTypes.LockerHub, 10);
            mRig.AddLocation(12, LocationTypes.ToolCrib, 10);

            // The picker is expected to keep org location 10 and locker hub 11 under it, and to
            // leave out tool crib 12.
            var tree = new LocationTreeDb(mRig.Connection).GetOrgLocationTreeForLockerHub();

            Assert.Equal(10, tree.Single(l => l.Id == 11).ParentId);
            Assert.Contains(tree, l => l.Id == 10);
            Assert.DoesNotContain(tree, l => l.Id == 12);
        }

        [Fact]
        public void HomeLocationCheckFindsOnlyLocationsUnderTheAncestor()
        {
            mRig.AddLocation(10, LocationTypes.OrgLocation, 1);
            mRig.AddLocation(11, LocationTypes.OrgLocation, 10);
            mRig.AddLocation(12, LocationTypes.OrgLocation, 1);
            var tree = new LocationTreeDb(mRig.Connection);

            // Id1 is the ancestor and Id2 the candidate. Location 11 sits under 10, while 12 is a
            // separate branch under the root.
            Assert.True(tree.IsDescendant(new WcfIdRelation { Id1 = 10, Id2 = 11 }));
            Assert.False(tree.IsDescendant(new WcfIdRelation { Id1 = 10, Id2 = 12 }));
        }

        [Fact]
        public void LocationPathRunsFromTheRootGiven_OrFromTheTop()
        {
            mRig.AddLocation(10, LocationTypes.OrgLocation, 1);
            mRig.AddLocation(11, LocationTypes.WorkLocation, 10);
            var treeDb = new LocationTreeDb(mRig.Connection);

            // With root 10 given, the path starts at L10. Locations added here without a name are
            // expected to be named L followed by their ID.
            Assert.Equal("L10/L11", treeDb.GetLocationPath(11, 10));
            // 99 is not above 11, so the path runs from the top location, whose name is read from
            // the table.
            Assert.Equal(mRig.Scalar("SELECT Name FROM Locations WHERE ID = 1") + "/L10/L11", treeDb.GetLocationPath(11, 99));
        }

        [Fact]
        public void AdminAncestorIsTheNearestOrgLocation()
        {
            mRig.AddLocation(10, LocationTypes.OrgLocation, 1);
            mRig.AddLocation(11, LocationTypes.ToolCrib, 10);
            var treeDb = new LocationTreeDb(mRig.Connection);

            Assert.Equal(10, treeDb.GetAdminAncestorId(11));
            // An org location is its own admin ancestor.
            Assert.Equal(10, treeDb.GetAdminAncestorId(10));
        }

        [Fact]
        public void MoveTreeLeavesOutTheLocationsOwnBranch()
        {
            mRig.AddLocation(10, LocationTypes.OrgLocation, 1);
            mRig.AddLocation(11, LocationTypes.OrgLocation, 10);
            mRig.AddLocation(12, LocationTypes.OrgLocation, 1);

            // Moving 10 must offer neither 10 itself nor its child 11 as a target, while other
            // branches such as 12 stay.
            var ids = new LocationTreeDb(mRig.Connection).GetOrgLocationTreeExcludeTargetBranch(10, false).Select(l => l.Id).ToList();

            Assert.Contains(12, ids);
            Assert.DoesNotContain(10, ids);
            Assert.DoesNotContain(11, ids);
        }

        [Fact]
        public void TemplateChildrenSelectorOffersActiveGenericsWithTheTemplatesSelected()
        {
            var genericDb = new LocationGenericDb(mRig.Connection);
            genericDb.Add(new WcfLocationGeneric(5, "Bay", LocationGenericTypes.All));
            genericDb.Add(new WcfLocationGeneric(6, "Dock", LocationGenericTypes.All));
            genericDb.Add(new WcfLocationGeneric(8, "Old", LocationGenericTypes.Deactivated));
            var templateDb = new LocationTemplateDb(mRig.Connection, false);
            templateDb.Add(new WcfTemplateUpdate { Id = 7, Name = "Hangar" });
            // Only generic 5 is linked to template 7. The junction's true flag is read back as
            // WorkOrderEnabled.
            templateDb.Add(new List<WcfTemplateGenericJunction> { new WcfTemplateGenericJunction(7, 5, true) });

            var generics = genericDb.GetDisplaySelectableListForTemplateId(7);

            // Deactivated generic 8 is not offered, and 5 and 6 are, in ID order.
            Assert.Equal(new[] { 5, 6 }, generics.Select(g => g.Id));
            Assert.True(generics[0].IsSelected && generics[0].WorkOrderEnabled);
            Assert.False(generics[1].IsSelected);
        }

        [Fact]
        public void WorkLocationPromptTakesTheNearestSettingsAbove()
        {
            mRig.AddLocation(10, LocationTypes.OrgLocation, 1);
            mRig.AddLocation(11, LocationTypes.OrgLocation, 10);
            var settings = WcfConfig.GetDefault(10);
            settings.SuppressWorkLocationsPrompt = true;
            settings.WorkOrderEntryEnabled = true;
            new ConfigDb(mRig.Connection).Add(settings);

            // Location 11 has no settings of its own, so those of its parent 10 apply. LocationId
            // names where they came from.
            var config = new WcfConfigGetter(mRig.Connection).GetAppliedConfigForLocationId(11);

            Assert.Equal(10, config.LocationId);
            Assert.True(config.SuppressWorkLocationsPrompt && config.WorkOrderEntryEnabled);
        }
    }
}
