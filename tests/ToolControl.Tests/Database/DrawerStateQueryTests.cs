/*
 * Seeds pockets in drawers 2 and 3 of location 2 and issues the tool in drawer 2's pocket to
 * employee 1. It then checks the training and issued flags that DrawerDataDb.RefreshDrawerStates
 * writes into the DrawerStateDisplay list it is handed.
 */
using System;
using System.Collections.Generic;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    public class DrawerStateQueryTests : IDisposable
    {
        private readonly UpdateRig mRig = new UpdateRig("TB000042");

        public void Dispose() => mRig.Dispose();

        [Fact]
        public void DrawersAreTrainedByTheirDataAndHoldTheIssuedToolsOfTheirPockets()
        {
            mRig.AddTool(10, 10, IssueBehavior.Durable);
            mRig.AddTool(11, 11, IssueBehavior.Durable);
            // PocketID = ID - 9 puts tool 10 in pocket 1 (drawer 2) and tool 11 in pocket 2
            // (drawer 3). Only tool 10 is issued, to employee 1.
            mRig.Execute(@"INSERT INTO ROIs (ID, X, Y, Width, Height) VALUES (1, 0, 0, 1, 1);
                INSERT INTO Pockets (ID, LocationID, Drawer, ROIID, MasterToolID, FoamFilePartNumber) VALUES (1, 2, 2, 1, 10, 'F'), (2, 2, 3, 1, 11, 'F');
                UPDATE Tools SET PocketID = ID - 9 WHERE ID IN (10, 11);
                INSERT INTO IssuedTools (ToolID, LoggingToolID, EmployeeID, IssuedTime, InTransit, Quantity, IssueBehavior) VALUES (10, 10, 1, '2026-01-01', 0, 1, 1)");
            var db = new DrawerDataDb(mRig.Connection);
            db.Add(new WcfDrawerData(2) { ValidCameraTraining = true, ValidSignatureTraining = true });
            // Drawer 3 has camera training but not signature training, and the assertions below
            // expect that to leave it untrained.
            db.Add(new WcfDrawerData(3) { ValidCameraTraining = true });
            var drawers = new List<DrawerStateDisplay> { new DrawerStateDisplay(2, 50), new DrawerStateDisplay(3, 50) };

            // The list is updated in place. Employee 1 is the one whose issued tools set
            // EmployeeHasIssuedTools.
            db.RefreshDrawerStates(drawers, 1);

            Assert.True(drawers[0].IsTrained && drawers[0].HasIssuedTools && drawers[0].EmployeeHasIssuedTools);
            Assert.False(drawers[1].IsTrained || drawers[1].HasIssuedTools || drawers[1].EmployeeHasIssuedTools);
        }
    }
}
