/*
 * Covers two things behind kit tools: the active location generics offered for a kit tool's
 * location, and the quantity rules for a kit child.
 */
using System.Linq;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class KitTemplateToolTests : System.IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig();

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void KitToolLocationPickerOffersActiveParentChildGenerics()
        {
            var genericDb = new LocationGenericDb(mRig.Connection);
            genericDb.Add(new WcfLocationGeneric(5, "Tray", LocationGenericTypes.All));
            genericDb.Add(new WcfLocationGeneric(6, "Bay", LocationGenericTypes.LocationTemplate));
            genericDb.Add(new WcfLocationGeneric(8, "Old", LocationGenericTypes.Deactivated));
            genericDb.Add(new WcfLocationGeneric(9, "Pouch", LocationGenericTypes.ToolParentChild));

            // Of the four generics, 9 (parent-child) and 5 (All) are expected, in that order.
            // Generic 6 is template-only and 8 is deactivated.
            var generics = genericDb.GetActiveOfType(LocationGenericTypes.ToolParentChild);

            Assert.Equal(new[] { 9, 5 }, generics.Select(g => g.Id));
        }

        [Fact]
        public void KitToolQuantitiesArePositiveAndWholeForDurableChildren()
        {
            var durable = new WcfMasterTool { IssueBehavior = IssueBehavior.Durable };
            var consumable = new WcfMasterTool { IssueBehavior = IssueBehavior.Consumable };

            // The fourth constructor argument is the one reported as MinQuantity and the fifth as
            // ReloadQuantity. A fractional minimum of 1.5 with a reload of 3 passes for a
            // consumable.
            Assert.Empty(WcfMasterToolParentChildValidator.ValidateQuantities(new WcfMasterToolParentChild(20, 10, null, 1.5m, 3m), consumable));
            // The same minimum of 1.5 fails for a durable child, which must be a whole number.
            Assert.Equal(FieldTypes.MinQuantity, WcfMasterToolParentChildValidator.ValidateQuantities(new WcfMasterToolParentChild(20, 10, null, 1.5m), durable).Single().Field);
            // A negative minimum fails even for a consumable.
            Assert.Equal(FieldTypes.MinQuantity, WcfMasterToolParentChildValidator.ValidateQuantities(new WcfMasterToolParentChild(20, 10, null, -1m), consumable).Single().Field);
            // A negative reload quantity is reported on its own field.
            Assert.Equal(FieldTypes.ReloadQuantity, WcfMasterToolParentChildValidator.ValidateQuantities(new WcfMasterToolParentChild(20, 10, null, 1m, -1m), consumable).Single().Field);
        }
    }
}
