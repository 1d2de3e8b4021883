using System;
using System.Text;
using GuiShared;
using GuiShared.ViewModels;
using Log = Common.Log;

namespace ToolControlGUI.Shared
{
    //  An overlay that runs a long job: the user's instructions, a progress bar with its text, and a log of the steps
    public abstract class AbstractProgressLogVM : AbstractStandardDeviceOverlayVM
    {
        private readonly object mLogLock = new object();
        private readonly StringBuilder mProgressLog = new StringBuilder();

        protected AbstractProgressLogVM(string userInstructions, IDisplayManagerInfo info) : base(userInstructions, info)
        {
            UserInstructions = userInstructions;
        }

        public string UserInstructions { get; }
        public string ProgressText { get; private set; }
        public double ProgressPercent { get; private set; }

        public string ProgressLog
        {
            get
            {
                lock (mLogLock)
                {
                    return mProgressLog.ToString();
                }
            }
        }

        /// <summary>Adds a line to the progress log</summary>
        protected void UpdateProgress(string message)
        {
            Log.Write(message);
            lock (mLogLock)
            {
                mProgressLog.AppendLine(message);
            }
            OnPropertyChanged(nameof(ProgressLog));
        }

        /// <param name="addToLog">also add the text as a line of the progress log</param>
        protected void RefreshProgressBar(string progressText, bool addToLog = true)
        {
            ProgressText = progressText;
            OnPropertyChanged(nameof(ProgressText));
            if (addToLog)
            {
                UpdateProgress(progressText);
            }
        }

        /// <param name="showCount">show "(done)/(total)" as the progress text</param>
        protected void RefreshProgressBar(int done, int total, bool showCount = false)
        {
            ProgressPercent = total > 0 ? Math.Min(100.0, done * 100.0 / total) : 100.0;
            OnPropertyChanged(nameof(ProgressPercent));
            if (showCount)
            {
                RefreshProgressBar($"({done})/({total})", false);
            }
        }
    }
}
