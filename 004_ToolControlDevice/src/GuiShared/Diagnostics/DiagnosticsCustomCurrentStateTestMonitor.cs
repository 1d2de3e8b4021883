using ToolControlSystem.Enums;

namespace GuiShared.Diagnostics
{
    //  A diagnostics test that reports a state of its own (pass, warn, fail, info) with its result
    public class DiagnosticsCustomCurrentStateTestMonitor : DiagnosticTestMonitor
    {
        public DiagnosticsCustomCurrentStateTestMonitor(string testName, ConditionLocations location, string details)
            : base(testName, location, details)
        {
        }

        public DiagnosticsTestStateValues State { get; private set; }
        public string DetailInfo => Details;

        public void Finish(ConditionCodes result, DiagnosticsTestStateValues state, string details)
        {
            State = state;
            OnPropertyChanged(nameof(State));
            Finish(result, details == Details ? null : details, true);
        }
    }

    public enum DiagnosticsTestStateValues
    {
        Pass,
        Info,
        Warn,
        Fail,
    }
}
