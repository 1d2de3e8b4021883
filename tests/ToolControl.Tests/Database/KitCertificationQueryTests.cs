/*
 * Builds a two-level kit, with 20 holding 21 and 21 holding tools 10 and 11, and gives master tool
 * 10 a certification. It then checks that the search from top parent 20 finds tool 10 beneath the
 * nested kit and leaves 11 out.
 */
using System;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem.Enums;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class KitCertificationQueryTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("LH000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void KitChildrenRequiringCertificationAreFoundAtAnyDepth()
        {
            mRig.AddTool(20, 20, IssueBehavior.Kit);
            mRig.AddTool(21, 21, IssueBehavior.Kit);
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            mRig.AddTool(11, 11, IssueBehavior.Durable);
            // Every parent-child row carries TopParentId 20, including the rows for the nested
            // kit's children. Master tool 10 is tool 10's own master, since AddTool was given 10
            // twice.
            mRig.Execute(@"INSERT INTO CustomText (ID, Localized, en) VALUES (900, 0, 'Torque'); INSERT INTO Certifications (ID, CustomTextID) VALUES (3, 900);
                INSERT INTO MasterTools_Certifications (MasterToolID, CertificationID) VALUES (10, 3);
                INSERT INTO ToolsParentChild (ParentId, ChildId, TopParentId) VALUES (20, 21, 20), (21, 10, 20), (21, 11, 20)");

            var tools = new WcfToolGetter(mRig.Connection).FilterByChildrenOfTopParentRequiringCertification(20);

            Assert.Equal(10, tools.Single().ID);
        }
    }
}
