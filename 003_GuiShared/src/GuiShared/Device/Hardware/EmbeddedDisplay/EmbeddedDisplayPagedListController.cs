/*
 * Shows one list item at a time on the embedded display, with a fixed title line followed by the
 * lines formatCallback produces for the current item. Right-hand end caps mark cancel (X) and
 * up/down scrolling. Setup rebuilds the end caps and a blank layout whenever the list changes.
 * UpdateDisplay fills the item lines and sends all lines to the display registration. Up and down
 * wrap around the list, and cancel runs the cancel command. mDisplayLock serializes list
 * replacement, repainting and button handling, and C# lock is re-entrant, so UpdateDisplay can
 * lock again inside a held lock.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    public class EmbeddedDisplayPagedListController<T> : IEmbeddedDisplayController
    {
        private readonly string mTitle;
        private readonly string mEmptyListMessage;


        private readonly object mDisplayLock = new object();
        private IDisplayManagerBase mInfo;
        private IEmbeddedDisplayController mParentController;
        private EmbeddedDisplayManager.Registration mDisplayRegistration;
        private Func<T, string[]> mFormatCallback;
        private List<T> mItems;
        private int mItemIndex;
        private bool mSupportsScrolling;
        private ICommand mCancelCommand;
        private string[] mDisplayStrings;
        private string[] mEndCapStrings;
        /// <summary>
        /// Lines at the top (the title) that item text never overwrites.
        /// </summary>
        private readonly int mLockedDisplayLines = 1;

        /// <summary>
        /// Create a paged list of items for viewing/selecting.
        /// </summary>
        /// <param name="title">title show on top line.  this must fit on the line.</param>
        /// <param name="items">items to display in from first to last</param>
        /// <param name="formatCallback">callback to convert an item into a string array that will be used as the bottom display lines, if more lines are provided than shown by the screen, remaining ones will be ignored.</param>
        /// <param name="cancelCommand">(optional) command to execute when esc or cancel button is pressed</param>
        /// <param name="startingIndex">(optional) initial index to view</param>
        /// <param name="parentController">(optional) parent controller that will be informed of this controllers completion</param>
        /// <param name="emptyListMessage">(option) message to show when the list is empty, null uses default</param>
        public EmbeddedDisplayPagedListController(IDisplayManagerBase info, string title, IEnumerable<T> items, Func<T, string[]> formatCallback, ICommand cancelCommand, int startingIndex = 0, IEmbeddedDisplayController parentController = null, string emptyListMessage = null)
        {
            mInfo = info;
            mCancelCommand = cancelCommand;
            mFormatCallback = formatCallback;
            mParentController = parentController;
            mTitle = title;
            mEmptyListMessage = emptyListMessage ?? "  (No Items)";
            mItems = items.ToList();

            // An out-of-range index falls back to 0. The warning is skipped for an empty list,
            // where no valid index exists.
            if (startingIndex < 0 || startingIndex > mItems.Count - 1)
            {
                if (mItems.Count > 0) { Log.Write(Log.Type.Warning, $"Starting index of {startingIndex} outside valid range"); }
                mItemIndex = 0;
            }
            else { mItemIndex = startingIndex; }

            // Setup must run before registering and painting, because it allocates the arrays that
            // UpdateDisplay writes into.
            Setup();
            mDisplayRegistration = mInfo.EmbeddedDisplay.RegisterForControl(this);
            UpdateDisplay();
        }

        public void Dispose()
        {
            if (mDisplayRegistration != null)
            {
                mDisplayRegistration.Dispose();
                mDisplayRegistration = null;
            }
            mParentController?.ChildClosing();
        }

        /// <summary>
        /// Replacing the list resets to the first item and reruns Setup, because scrolling support
        /// and the empty message depend on the item count.
        /// </summary>
        public void ListUpdated(IEnumerable<T> newList)
        {
            lock (mDisplayLock)
            {
                mItems = newList.ToList();
                mItemIndex = 0;
                Setup();
                UpdateDisplay();
            }
        }


        public void ChildClosing()
        {
            UpdateDisplay(); //only ever us this as a sub controller, so it should have regained focus
        }

        public bool OverridesButtonPress => false;

        /// <summary>
        /// Scrolling is enabled only for more than one item. End caps are computed per line, and
        /// the title and blank lines are laid out before any item is drawn.
        /// </summary>
        private void Setup()
        {
            mSupportsScrolling = mItems.Count > 1;

            mDisplayStrings = new string[mInfo.EmbeddedDisplay.DisplayLines];
            mEndCapStrings = new string[mInfo.EmbeddedDisplay.DisplayLines];

            int currentLine = 0;
            mEndCapStrings[currentLine++] = mCancelCommand != null ? $"{' '}X" : string.Empty;
            if (mSupportsScrolling)
            {
                // Scrolling needs the title line plus one line for each arrow cap.
                if (mInfo.EmbeddedDisplay.DisplayLines < 3)
                {
                    throw new NotSupportedException("Assuming at least 3 lines available");
                }
                // For example, on a 4-line display with cancel and 3 items, the caps are " X",
                // space plus up arrow, space plus down arrow, and then the remaining line.
                mEndCapStrings[currentLine++] = $"{' '}{mInfo.EmbeddedDisplay.UpArrow}";
                mEndCapStrings[currentLine++] = $"{' '}{mInfo.EmbeddedDisplay.DownArrow}";
            }
            for (int i = currentLine; i < mInfo.EmbeddedDisplay.DisplayLines; i++) { mEndCapStrings[i++] = string.Empty; }

            currentLine = 0;
            mDisplayStrings[currentLine] = mInfo.EmbeddedDisplay.TrimLineToFit(mTitle, mEndCapStrings[currentLine]);
            currentLine++;
            if (mItems.Count == 0)
            {
                mDisplayStrings[currentLine] = mInfo.EmbeddedDisplay.TrimLineToFit(mEmptyListMessage, mEndCapStrings[currentLine]);
                currentLine++;
            }
            while(currentLine < mDisplayStrings.Length)
            {
                mDisplayStrings[currentLine] = mInfo.EmbeddedDisplay.TrimLineToFit(string.Empty, mEndCapStrings[currentLine]);
                currentLine++;
            }
        }

        private void UpdateDisplay()
        {
            lock (mDisplayLock)
            {
                if (mItems.Count > 0)
                {
                    var item = mItems[mItemIndex];
                    var formattedItem = mFormatCallback(item);
                    int formattedIndex = 0;
                    for (int i = mLockedDisplayLines; i < mDisplayStrings.Length; i++)
                    {
                        mDisplayStrings[i] = mInfo.EmbeddedDisplay.TrimLineToFit(formattedIndex < formattedItem.Length ? formattedItem[formattedIndex++] : string.Empty, mEndCapStrings[i]);
                    }
                }
                mDisplayRegistration?.SetTextRequest(mDisplayStrings);
            }
        }

        /// <returns>false: button not handled, true: button handled here</returns>
        public bool OnButtonPressed(EmbeddedDisplayButtons button)
        {
            bool handled = false;
            if (mParentController?.OverridesButtonPress == true)
            {
                //give the parent controller the first crack at the button (overriding out paging/cancel)
                handled = mParentController.OnButtonPressed(button);
                if (handled) { return true; }
            }

            if (mDisplayRegistration != null)
            {
                switch (button)
                {
                    // Up and down act only when scrolling is supported, otherwise they return
                    // false. Both wrap at the ends; for example, with 3 items at index 0, up goes
                    // to index 2.
                    case EmbeddedDisplayButtons.TopArrow:
                        if (mSupportsScrolling)
                        {
                            lock (mDisplayLock)
                            {
                                mItemIndex--;
                                if (mItemIndex < 0) { mItemIndex = mItems.Count - 1; }
                                handled = true;
                                UpdateDisplay();
                            }
                        }
                        break;
                    case EmbeddedDisplayButtons.BottomArrow:
                        if (mSupportsScrolling)
                        {
                            lock (mDisplayLock)
                            {
                                mItemIndex++;
                                if (mItemIndex > mItems.Count - 1) { mItemIndex = 0; }
                                handled = true;
                                UpdateDisplay();
                            }
                        }
                        break;
                    // Cancel counts as handled only when a cancel command exists, and the command
                    // runs while the display lock is held.
                    case EmbeddedDisplayButtons.CancelButton:
                        if (mCancelCommand != null)
                        {
                            lock (mDisplayLock)
                            {
                                handled = true;
                                mCancelCommand.Execute(null);
                            }
                        }
                        break;

                }
            }
            return handled;
        }
    }
}
