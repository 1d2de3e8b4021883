/*
 * Tracks one diagnostic test from start to finish for display. Start stamps the start time and
 * clears any earlier end time and result. UpdateDetails appends lines to Details. Finish appends
 * its own details, stamps the end time and builds the result condition at the location given to
 * the constructor. IsRunning is derived from the two times, so it is true only between Start and
 * Finish. Start and Finish raise change notifications only when asked to, while UpdateDetails
 * always raises one.
 */
using System;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.Diagnostics
{
    //  One test of a diagnostics run: what it tests, the details gathered, and how it ended.
    //  With notify set (someone shows the run) the changes are announced.
    public class DiagnosticTestMonitor : NotifyPropertyChangedBase
    {
        private readonly ConditionLocations mLocation;

        public DiagnosticTestMonitor(string testName, ConditionLocations location, string details)
        {
            TestName = testName;
            mLocation = location;
            Details = details;
        }

        public string TestName { get; }
        public string Details { get; private set; }
        public DateTime? StartTime { get; private set; }
        public DateTime? EndTime { get; private set; }
        public ConditionInfo Result { get; private set; }
        public bool IsRunning => StartTime.HasValue && !EndTime.HasValue;

        public void Start(bool notify)
        {
            StartTime = DateTime.Now;
            EndTime = null;
            Result = null;
            if (notify)
            {
                OnPropertyChanged(nameof(StartTime));
                OnPropertyChanged(nameof(IsRunning));
            }
        }

        public void UpdateDetails(string details)
        {
            // Lines accumulate one per call: with Details "a", UpdateDetails("b") gives "a", a
            // newline, then "b". A null or empty current value is simply replaced.
            Details = string.IsNullOrEmpty(Details) ? details : Details + Environment.NewLine + details;
            OnPropertyChanged(nameof(Details));
        }

        public void Finish(ConditionCodes result, string details, bool notify)
        {
            if (!string.IsNullOrEmpty(details))
            {
                UpdateDetails(details);
            }
            EndTime = DateTime.Now;
            // The result carries only this call's details, while Details keeps the whole
            // accumulated text.
            Result = new ConditionInfo(result, mLocation, details);
            if (notify)
            {
                OnPropertyChanged(nameof(EndTime));
                OnPropertyChanged(nameof(IsRunning));
                OnPropertyChanged(nameof(Result));
            }
        }
    }
}
