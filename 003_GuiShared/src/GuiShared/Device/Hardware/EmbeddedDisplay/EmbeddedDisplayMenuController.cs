/*
 * Shows a list of menu items on a fixed-size character display and lets hardware buttons move a
 * highlight and select items. The constructor lays out the title on one or two lines, registers
 * with the display and paints. UpdateDisplay then redraws the item lines as a circular window that
 * starts at the highlighted item. Button presses go first to a parent that overrides them, then
 * move the index, run the selected item's command or run the cancel command. Dispose unregisters,
 * unsubscribes and tells the parent to repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.Device.Login;
using GuiShared.ViewModels;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    /// <summary>
    /// Paginated menu selection for embedded displays, including "top-level" menus (without a parent controller) and
    /// submenus nested as part of another controller.
    /// </summary>
    public class EmbeddedDisplayMenuController : IEmbeddedDisplayController
    {
        /// <summary>
        /// Number of title lines above the item list: 1, or 2 when the title does not fit on the
        /// first line.
        /// </summary>
        private int mMenuItemsDisplayOffsetLines;

        private readonly IDisplayManagerBase mInfo;
        private List<IMenuButtonProvider> mMenuItems;

        private EmbeddedDisplayManager.Registration mDisplayRegistration;
        private readonly System.Windows.Input.ICommand mMenuCancelCommand;
        private readonly IEmbeddedDisplayController mParentController;
        private int mCurrentMenuIndex;
        /// <summary>
        /// Item lines available below the title, equal to DisplayLines minus the title line count.
        /// </summary>
        private readonly int mDisplayedMenuLines;
        private readonly string[] mDisplayStrings;

        /// <summary>
        /// Create a submenu controller to be used with overlay displays for user selection.
        /// </summary>
        /// <param name="menuTitle">title at the top of the screen</param>
        /// <param name="menuOptions">collection of menu options</param>
        /// <param name="menuCancelCommand">(optional) command to execute when menu cancel button is pressed (null value not show cancel button).</param>
        public EmbeddedDisplayMenuController(IDisplayManagerBase info, string menuTitle, IEnumerable<IMenuButtonProvider> menuOptions, System.Windows.Input.ICommand menuCancelCommand, int startingIndex = 0, IEmbeddedDisplayController parentController = null)
        {
            mInfo = info;
            mParentController = parentController;
            mMenuItems = menuOptions.ToList();
            // An out-of-range starting index falls back to the first item, which is also 0 for an
            // empty list.
            if (startingIndex < 0 || startingIndex >= mMenuItems.Count) { mCurrentMenuIndex = 0; }
            else { mCurrentMenuIndex = startingIndex; }
            mMenuCancelCommand = menuCancelCommand;

            // With no display, or fewer than two lines, the controller never registers or
            // subscribes. Nothing is drawn, and button presses are handled only by an overriding
            // parent.
            if (info.EmbeddedDisplay == null) { return; }
            if (info.EmbeddedDisplay.DisplayLines < 2)
            {
                Log.Write(Log.Type.Error, $"Embedded display menu not supported for DisplayLines = {info.EmbeddedDisplay.DisplayLines}");
                return;
            }

            mDisplayStrings = new string[info.EmbeddedDisplay.DisplayLines];
            for (int i = 0; i < mDisplayStrings.Length; i++) { mDisplayStrings[i] = string.Empty; }


            // When nested under a parent, the title line also reserves room for a space and the
            // left and right arrow icons.
            string activeSubControllerEndCap = mParentController != null
                ? $" {info.EmbeddedDisplay.LeftArrow}{info.EmbeddedDisplay.RightArrow}"
                : null;

            // For example, on a 20-column display with a three-character end cap, a title longer
            // than 17 characters needs a second line.
            if (menuTitle.Length > info.EmbeddedDisplay.DisplayColumns - (activeSubControllerEndCap?.Length ?? 0))
            {
                //menu title overflows, need an extra line at the top to make room
                mMenuItemsDisplayOffsetLines = 2;
            }
            else { mMenuItemsDisplayOffsetLines = 1; }

            mDisplayedMenuLines = info.EmbeddedDisplay.DisplayLines - mMenuItemsDisplayOffsetLines;

            mDisplayStrings[0] = info.EmbeddedDisplay.TrimLineToFit(menuTitle, activeSubControllerEndCap);
            if (mMenuItemsDisplayOffsetLines > 1)
            {
                // The second line continues the title from the column where the first line's room
                // ends, and it is trimmed to fit.
                mDisplayStrings[1] = info.EmbeddedDisplay.TrimLineToFit(menuTitle.Substring(info.EmbeddedDisplay.DisplayColumns - (activeSubControllerEndCap?.Length ?? 0)));
            }
            mDisplayRegistration = info.EmbeddedDisplay.RegisterForControl(this);
            UpdateDisplay();
            // Repaints on each login completion, delivered on the UI thread, so the lock icons
            // follow each command's current CanExecute.
            mInfo.EventManager.GetEvent<Events.LogInCompleteEvent>().Subscribe(OnLogInComplete, Common.EventAggregator.Events.ThreadOption.UIThread, true);
        }
        public void Dispose()
        {
            // Unsubscribing here matches the subscription made at the end of a full construction.
            mInfo.EventManager.GetEvent<Events.LogInCompleteEvent>().Unsubscribe(OnLogInComplete);
            if (mDisplayRegistration != null)
            {
                mDisplayRegistration.Dispose();
                mDisplayRegistration = null;
            }
            // The parent is told last, so it repaints after this controller has released the
            // display.
            mParentController?.ChildClosing();
        }

        public void ChildClosing()
        {
            UpdateDisplay(); //only ever us this as a sub controller, so it should have regained focus
        }

        private void OnLogInComplete(LogInCompleteData data)
        {
            UpdateDisplay();
        }


        public bool OverridesButtonPress => false;


        /// <summary>
        /// The highlighted item sits on the first item line, and the following items wrap back to
        /// the start of the list. Each item appears at most once. For example, with five items, the
        /// highlight at 3 and three item lines, the lines show items 3, 4 and 0. With two items the
        /// third line gets only its prefix.
        /// </summary>
        private void UpdateDisplay()
        {
            if (mMenuItems.Count > 0)
            {
                int menuDisplayCount = mMenuItems.Count;
                int startingHilight = mCurrentMenuIndex;

                for (int i = 0; i < mDisplayedMenuLines; i++)
                {
                    mDisplayStrings[i + mMenuItemsDisplayOffsetLines] = mInfo.EmbeddedDisplay.TrimLineToFit(
                        GetMenuLinePrefix(i) + (menuDisplayCount-- > 0 ? FormatMenuItemForDisplay(mMenuItems[startingHilight++]) : ""));

                    // Wraps to the first item after the last one.
                    if (startingHilight > mMenuItems.Count - 1) { startingHilight = 0; }
                }
            }
            else { mDisplayStrings[1] = "   " + ToolControlSystem.LocalizedText.GUIStrings.NoneAvailable; }

            mDisplayRegistration?.SetTextRequest(mDisplayStrings);
        }

        /// <summary>
        /// The first item line gets the select icon that marks the highlight, the last item line
        /// gets the up and down arrows, and the others get three spaces. When only one item line
        /// exists, the arrows take priority.
        /// </summary>
        private string GetMenuLinePrefix(int menuLineIndex)
        {
            if (menuLineIndex == mDisplayedMenuLines - 1) { return mInfo.EmbeddedDisplay.UpArrow.ToString() + mInfo.EmbeddedDisplay.DownArrow + ' '; }
            if (menuLineIndex == 0) { return ' ' + mInfo.EmbeddedDisplay.SelectIcon.ToString() + ' '; }
            return "   ";
        }

        /// <summary>
        /// Items whose command cannot run now are still listed, with a lock icon in front.
        /// </summary>
        private string FormatMenuItemForDisplay(IMenuButtonProvider menuItem)
        {
            if (!menuItem.SelectCommand.CanExecute(null)) { return mInfo.EmbeddedDisplay.LockIcon.ToString() + menuItem.ShortDisplayName; }
            return menuItem.ShortDisplayName;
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

            // Without a registration, only an overriding parent can handle the press, so this
            // returns false.
            if (mDisplayRegistration != null)
            {
                switch (button)
                {
                    // Left and right are not handled here and return false.
                    case EmbeddedDisplayButtons.LeftArrow:
                    case EmbeddedDisplayButtons.RightArrow:
                        break;
                    // Down moves forward and wraps from the last item to the first.
                    case EmbeddedDisplayButtons.BottomArrow:
                        handled = true;
                        mCurrentMenuIndex++;
                        if (mCurrentMenuIndex > mMenuItems.Count - 1) { mCurrentMenuIndex = 0; }
                        UpdateDisplay();
                        break;
                    // Up moves back and wraps from the first item to the last. For example, with 4
                    // items at index 0, it moves to index 3.
                    case EmbeddedDisplayButtons.TopArrow:
                        handled = true;
                        mCurrentMenuIndex--;
                        if (mCurrentMenuIndex < 0) { mCurrentMenuIndex = mMenuItems.Count - 1; }
                        UpdateDisplay();
                        break;
                    // OK counts as handled even when the list is empty or the command cannot run.
                    // The selected item itself is passed as the command parameter.
                    case EmbeddedDisplayButtons.OkButton:
                        handled = true;
                        if (mMenuItems.Count == 0) { break; }
                        var selectedItem = mMenuItems[mCurrentMenuIndex];
                        if (selectedItem.SelectCommand.CanExecute(null))
                        {
                            selectedItem.SelectCommand.Execute(selectedItem);
                        }
                        break;
                    // Cancel counts as handled even when no cancel command was given.
                    case EmbeddedDisplayButtons.CancelButton:
                        handled = true;
                        mMenuCancelCommand?.Execute(null);
                        break;

                }
            }
            return handled;
        }

        /// <summary>
        /// Replaces only the first title line, with no end cap reserved, and leaves a second title
        /// line unchanged.
        /// </summary>
        public void UpdateTopLine(string newTitle)
        {
            mDisplayStrings[0] = mInfo.EmbeddedDisplay.TrimLineToFit(newTitle);
            UpdateDisplay(); //make this redo the whole page for convenience
        }
    }
}
