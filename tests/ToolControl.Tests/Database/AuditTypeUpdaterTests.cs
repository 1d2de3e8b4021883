using System;
using System.Collections.Generic;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    //  An audit type the service saved, written to a device database as AuditTypeGuiUpdater does
    public class AuditTypeUpdaterTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        private static WcfAuditTypeUpdate Update(int id, string name, AuditToolTypes toolType) => new WcfAuditTypeUpdate
        {
            AuditType = new WcfAuditType { Id = id, Name = name, ToolType = toolType, CustomText = new WcfCustomText { Texts = new Dictionary<string, string> { ["en"] = name } } },
        };

        [Fact]
        public void AuditType_IsAddedThenChanged_AndAnotherMayNotTakeItsName()
        {
            var added = mRig.Run(new AuditTypeUpdater(Update(7, "Weekly", AuditToolTypes.AllToolTypesAuditsOnly)));
            var changed = mRig.Run(new AuditTypeUpdater(Update(7, "Weekly check", AuditToolTypes.KitToolsAuditsOnly)));

            Assert.Equal(LogActions.DataAdded, Assert.Single(added).ActionID);
            Assert.NotEmpty(changed);
            Assert.Equal("Weekly check/2/Weekly check", mRig.Scalar("SELECT a.Name || '/' || a.ToolType || '/' || t.en FROM AuditTypes a JOIN CustomText t ON t.ID = a.CustomTextID WHERE a.ID = 7"));
            Assert.Throws<ToolControlValidationException>(() => mRig.Run(new AuditTypeUpdater(Update(8, "Weekly check", AuditToolTypes.AllToolTypesAuditsOnly))));
        }
    }
}
