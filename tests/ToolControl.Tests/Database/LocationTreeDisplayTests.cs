using System.Linq;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class LocationTreeDisplayTests : System.IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig();

        public void Dispose() => mRig.Dispose();

        private void AddLocation(int id, LocationTypes type, int parentId)
        {
            mRig.Run(new LocationUpdater(new WcfLocationUpdate { Location = new WcfLocation(type) { Id = id, Name = "L" + id }, ParentId = parentId }, false, null));
        }

        [Fact]
        public void DeliveryPickerTreeHoldsOrganisationAndLockerHubs()
        {
            AddLocation(10, LocationTypes.OrgLocation, 1);
            AddLocation(11, LocationTypes.LockerHub, 10);
            AddLocation(12, LocationTypes.ToolCrib, 10);

            var tree = new LocationTreeDb(mRig.Connection).GetOrgLocationTreeForLockerHub();

            Assert.Equal(10, tree.Single(l => l.Id == 11).ParentId);
            Assert.Contains(tree, l => l.Id == 10);
            Assert.DoesNotContain(tree, l => l.Id == 12);
        }

        [Fact]
        public void HomeLocationCheckFindsOnlyLocationsUnderTheAncestor()
        {
            AddLocation(10, LocationTypes.OrgLocation, 1);
            AddLocation(11, LocationTypes.OrgLocation, 10);
            AddLocation(12, LocationTypes.OrgLocation, 1);
            var tree = new LocationTreeDb(mRig.Connection);

            Assert.True(tree.IsDescendant(new WcfIdRelation { Id1 = 10, Id2 = 11 }));
            Assert.False(tree.IsDescendant(new WcfIdRelation { Id1 = 10, Id2 = 12 }));
        }

        [Fact]
        public void MoveTreeLeavesOutTheLocationsOwnBranch()
        {
            AddLocation(10, LocationTypes.OrgLocation, 1);
            AddLocation(11, LocationTypes.OrgLocation, 10);
            AddLocation(12, LocationTypes.OrgLocation, 1);

            var ids = new LocationTreeDb(mRig.Connection).GetOrgLocationTreeExcludeTargetBranch(10, false).Select(l => l.Id).ToList();

            Assert.Contains(12, ids);
            Assert.DoesNotContain(10, ids);
            Assert.DoesNotContain(11, ids);
        }

        [Fact]
        public void TemplateChildrenSelectorOffersActiveGenericsWithTheTemplatesSelected()
        {
            mRig.Run(new LocationGenericUpdater(new WcfLocationGeneric(5, "Bay", LocationGenericTypes.All)));
            mRig.Run(new LocationGenericUpdater(new WcfLocationGeneric(6, "Dock", LocationGenericTypes.All)));
            mRig.Run(new LocationGenericUpdater(new WcfLocationGeneric(8, "Old", LocationGenericTypes.Deactivated)));
            mRig.Run(new LocationTemplateUpdater(new WcfTemplateUpdate { Id = 7, Name = "Hangar", Generics = new[] { new WcfTemplateGenericJunction(7, 5, true) } }));

            var generics = new LocationGenericDb(mRig.Connection, false).GetDisplaySelectableListForTemplateId(7);

            Assert.Equal(new[] { 5, 6 }, generics.Select(g => g.Id));
            Assert.True(generics[0].IsSelected && generics[0].WorkOrderEnabled);
            Assert.False(generics[1].IsSelected);
        }

        [Fact]
        public void WorkLocationPromptTakesTheNearestSettingsAbove()
        {
            AddLocation(10, LocationTypes.OrgLocation, 1);
            AddLocation(11, LocationTypes.OrgLocation, 10);
            var settings = WcfConfig.GetDefault(10);
            settings.SuppressWorkLocationsPrompt = true;
            settings.WorkOrderEntryEnabled = true;
            new ConfigDb(mRig.Connection).Add(settings);

            var config = new WcfConfigGetter(mRig.Connection).GetAppliedConfigForLocationId(11);

            Assert.Equal(10, config.LocationId);
            Assert.True(config.SuppressWorkLocationsPrompt && config.WorkOrderEntryEnabled);
        }
    }
}
