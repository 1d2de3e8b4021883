/*
 * Shows a progress bar as a row of block icons whose length follows elapsed time over total time.
 * The line is redrawn only when the block count changes.
 */
using Common;
using System;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    public class EmbeddedDisplayProgressBar : EmbeddedDisplayController
    {
        private int mProgress;


        public EmbeddedDisplayProgressBar(IDisplayManagerBase info, System.Windows.Input.ICommand closeOverlayCommand, string title)
            : base(info, closeOverlayCommand, title, string.Empty, info.EmbeddedDisplay.DisplayLines - 1, 1) { }

        public void UpdateTimer(double elapsedTime, double totalTime)
        {
            // Scales the elapsed fraction to the column count and rounds. For example, 7.5 of 30
            // seconds on a 20-column display gives 5 blocks.
            int newProgress = (int)Math.Round(elapsedTime / totalTime * mInfo.EmbeddedDisplay.DisplayColumns);
            if (newProgress != mProgress)
            {
                mProgress = newProgress;
                TextUpdated(new string(mInfo.EmbeddedDisplay.BlockIcon, newProgress), false, false);

            }
        }
    }
}
