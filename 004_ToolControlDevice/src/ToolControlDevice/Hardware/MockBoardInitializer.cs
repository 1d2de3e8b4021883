/*
 * Simulates a board start-up: it reports the initializing status, optionally blocks for two
 * seconds, runs the board-up action, then reports a Normal condition at the configured location.
 */
using System;
using System.Threading;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware
{
    //  A simulated board's start: after a board's wait when asked, the board is up
    public class MockBoardInitializer : IHardwareInitializer
    {
        private readonly bool mSimulateInitWithWait;
        private readonly ConditionLocations mLocation;
        private readonly Action mBoardUp;

        public MockBoardInitializer(bool simulateInitWithWait, ConditionLocations location, Action boardUp)
        {
            mSimulateInitWithWait = simulateInitWithWait;
            mLocation = location;
            mBoardUp = boardUp;
        }

        public event Action<string> StatusUpdated;

        public void Start(Action<ConditionInfo> callback)
        {
            StatusUpdated?.Invoke(ToolControlSystem.LocalizedText.GUIStrings.Initializing);
            if (mSimulateInitWithWait)
            {
                // Blocks the calling thread for 2000 ms, so Start returns only after the simulated
                // wait.
                Thread.Sleep(2000);
            }
            // The board-up action runs before the callback, so whatever it sets is already in
            // place when the caller receives Normal.
            mBoardUp();
            callback?.Invoke(new ConditionInfo(ConditionCodes.Normal, mLocation));
        }
    }
}
