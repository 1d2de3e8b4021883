using System;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.Diagnostics
{
    //  One step of a diagnostics run as its screen shows it: running with its details, then its result
    public class DiagnosticTestMonitor : NotifyPropertyChangedBase
    {
        private readonly ConditionLocations mLocation;

        public DiagnosticTestMonitor(string testName, ConditionLocations location, string details = null)
        {
            TestName = testName;
            mLocation = location;
            Details = details;
        }

        public string TestName { get; }
        public string Details { get; private set; }
        public bool IsRunning { get; private set; }
        public DateTime StartTime { get; private set; }
        public TimeSpan Duration { get; private set; }
        public ConditionInfo Result { get; private set; }

        /// <param name="writeToLog">log the step (diagnostics are being watched)</param>
        public void Start(bool writeToLog)
        {
            StartTime = DateTime.Now;
            Result = null;
            IsRunning = true;
            if (writeToLog)
            {
                Log.Write($"Diagnostics {TestName}: started {Details}");
            }
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(Result));
        }

        public void UpdateDetails(string details)
        {
            Details = details;
            OnPropertyChanged(nameof(Details));
        }

        public void Finish(ConditionCodes result, string details, bool writeToLog)
        {
            if (details != null)
            {
                UpdateDetails(details);
            }
            Duration = IsRunning ? DateTime.Now - StartTime : TimeSpan.Zero;
            IsRunning = false;
            Result = new ConditionInfo(result, mLocation, Details);
            if (writeToLog)
            {
                Log.Write($"Diagnostics {TestName}: {Result.DevInfo()} ({Duration.TotalMilliseconds:0} ms)");
            }
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(Result));
        }
    }
}
