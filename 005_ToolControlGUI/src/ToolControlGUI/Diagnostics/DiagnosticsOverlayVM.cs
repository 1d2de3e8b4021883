/*
 * Shows the text of today's log files in an overlay, joined in the order Log.GetRangeOfLogs
 * returns them. The constructor loads the text once, and the refresh command reloads it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Diagnostics
{
    //  The program's log of today (Log's file), read again on refresh
    public class DiagnosticsOverlayVM : AbstractOverlayVM
    {
        public DiagnosticsOverlayVM(IDisplayManagerInfo info)
            : base(info)
        {
            RefreshCommand = info.CommandFactory.Create(x => Refresh(), ConditionLocations.DiagnosticsVM, HandlerType.DisplayOverlay_Background, true);
            CloseCommand = info.CommandFactory.Create(x => HardCancel(OverlayFinishTypes.Submitted), ConditionLocations.CancelCommand, HandlerType.DisplayOverlay_Background, true);
            // Loaded here so the text is present when the overlay first binds.
            Refresh();
        }

        public string LogText { get; private set; }

        public ICommand RefreshCommand { get; }

        public ICommand CloseCommand { get; }

        private void Refresh()
        {
            LogText = string.Concat(Log.GetRangeOfLogs(DateTime.Today, DateTime.Today).Select(ReadLog));
            // LogText has a private setter that raises no notification, so the change is announced
            // here.
            OnPropertyChanged(nameof(LogText));
        }

        private static string ReadLog(FileInfo file)
        {
            // ReadWrite sharing lets the file open even while the logger may still hold it open
            // for writing.
            using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
