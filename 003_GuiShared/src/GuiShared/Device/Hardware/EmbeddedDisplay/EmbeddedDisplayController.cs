/*
 * Registers itself as the controller of the embedded display and keeps the text as wrapped lines
 * plus a scroll offset. TextUpdated splits the text again and the arrow buttons move the offset.
 * Every change ends in UpdateDisplay, which builds one full screen of title lines and text window
 * lines and sends it through the registration. Dispose drops the registration, after which updates
 * reach nothing. mDisplayLock guards the lines, the offset and the registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    //  Holds the embedded display while it lives: a title at the top and text below it, which the arrows scroll when it
    //  does not fit; the cancel button runs the close command
    public class EmbeddedDisplayController : IEmbeddedDisplayController, IDisposable
    {
        private const string SCROLL_END_CAP = "  ";

        protected readonly IDisplayManagerBase mInfo;
        private readonly object mDisplayLock = new object();
        private readonly ICommand mCloseOverlayCommand;
        private readonly string mTitle;
        private readonly int mTitleLines;
        private readonly bool mWrapWords;
        private readonly int mMaxTextLines;
        private readonly bool mScrollable;
        private EmbeddedDisplayManager.Registration mDisplayRegistration;
        private List<string> mTextLines = new List<string>();
        /// <summary>
        /// Index of the text line shown at the top of the window.
        /// </summary>
        private int mScrollOffset;

        /// <summary>
        /// Fixed layout: no word wrap and no scrolling, and textLines caps how many text lines are
        /// kept.
        /// </summary>
        public EmbeddedDisplayController(IDisplayManagerBase info, ICommand closeOverlayCommand, string title, string text, int textLines, int titleLines)
            : this(info, closeOverlayCommand, text, titleLines, title, false, textLines, false)
        {
        }

        /// <param name="titleLines">lines at the top kept for the title</param>
        /// <param name="wrapWords">break the text between words (false: cut it at each line's width)</param>
        /// <param name="maxTextLines">lines of text kept, 0 for all</param>
        /// <param name="scrollable">the up and down arrows scroll text that does not fit</param>
        public EmbeddedDisplayController(IDisplayManagerBase info, ICommand closeOverlayCommand, string text, int titleLines = 0, string title = null,
            bool wrapWords = true, int maxTextLines = 0, bool scrollable = true)
        {
            mInfo = info;
            mCloseOverlayCommand = closeOverlayCommand;
            mTitle = title;
            mTitleLines = titleLines;
            mWrapWords = wrapWords;
            mMaxTextLines = maxTextLines;
            mScrollable = scrollable;
            // Registered before TextUpdated runs, so the first screen goes out through this
            // registration.
            mDisplayRegistration = info.EmbeddedDisplay.RegisterForControl(this);
            TextUpdated(text);
        }

        public virtual bool OverridesButtonPress => false;

        /// <summary>
        /// Scrollable text leaves room for the two-character end cap: 20 columns give 18 characters
        /// of text.
        /// </summary>
        private int TextWidth => mInfo.EmbeddedDisplay.DisplayColumns - (mScrollable ? SCROLL_END_CAP.Length : 0);
        /// <summary>
        /// Example: 4 display lines with 1 title line leave a 3-line text window.
        /// </summary>
        private int WindowLines => mInfo.EmbeddedDisplay.DisplayLines - mTitleLines;

        public virtual void Dispose()
        {
            lock (mDisplayLock)
            {
                mDisplayRegistration?.Dispose();
                mDisplayRegistration = null;
            }
        }

        public void ChildClosing()
        {
            UpdateDisplay();
        }

        /// <param name="scrollToTop">show the text from its first line</param>
        /// <param name="logText">write the new text to the log</param>
        protected void TextUpdated(string text, bool scrollToTop = true, bool logText = true)
        {
            if (logText)
            {
                Common.Log.Write(Common.Log.Type.DETAIL, $"Embedded display: {text}");
            }
            lock (mDisplayLock)
            {
                var lines = SplitIntoLines(text, TextWidth, mWrapWords);
                mTextLines = mMaxTextLines > 0 ? lines.Take(mMaxTextLines).ToList() : lines;
                // When the position is kept, the offset is clamped to the last full window: 10
                // lines in a 3-line window allow an offset of at most 7.
                mScrollOffset = scrollToTop ? 0 : Math.Min(mScrollOffset, Math.Max(0, mTextLines.Count - WindowLines));
            }
            UpdateDisplay();
        }

        /// <returns>false: button not handled, true: button handled here</returns>
        public virtual bool OnButtonPressed(EmbeddedDisplayButtons button)
        {
            switch (button)
            {
                case EmbeddedDisplayButtons.TopArrow:
                case EmbeddedDisplayButtons.BottomArrow:
                    if (!mScrollable)
                    {
                        return false;
                    }
                    lock (mDisplayLock)
                    {
                        int lastOffset = Math.Max(0, mTextLines.Count - WindowLines);
                        // TopArrow moves up one line and BottomArrow down one, clamped between 0
                        // and the offset of the last full window.
                        mScrollOffset = Math.Max(0, Math.Min(lastOffset, mScrollOffset + (button == EmbeddedDisplayButtons.TopArrow ? -1 : 1)));
                    }
                    UpdateDisplay();
                    return true;
                case EmbeddedDisplayButtons.CancelButton:
                    // Handled only when the close command exists and can run now.
                    if (mCloseOverlayCommand?.CanExecute(null) == true)
                    {
                        mCloseOverlayCommand.Execute(null);
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

        private void UpdateDisplay()
        {
            lock (mDisplayLock)
            {
                var display = mInfo.EmbeddedDisplay;
                var lines = new string[display.DisplayLines];
                // The title wraps between words at the full column count, with no end cap.
                var titleLines = SplitIntoLines(mTitle, display.DisplayColumns, true);
                for (int i = 0; i < mTitleLines && i < lines.Length; i++)
                {
                    lines[i] = display.TrimLineToFit(i < titleLines.Count ? titleLines[i] : null);
                }
                for (int i = 0; i < WindowLines; i++)
                {
                    int textIndex = mScrollOffset + i;
                    string endCap = null;
                    if (mScrollable)
                    {
                        endCap = SCROLL_END_CAP;
                        // The up arrow is tested first, so in a one-line window that is scrolled
                        // down it wins over the down arrow.
                        if (i == 0 && mScrollOffset > 0)
                        {
                            endCap = " " + display.UpArrow;
                        }
                        else if (i == WindowLines - 1 && textIndex < mTextLines.Count - 1)
                        {
                            endCap = " " + display.DownArrow;
                        }
                    }
                    // Window lines past the end of the text pass null to TrimLineToFit, as do
                    // title lines that the title does not fill.
                    lines[mTitleLines + i] = display.TrimLineToFit(textIndex < mTextLines.Count ? mTextLines[textIndex] : null, endCap);
                }
                mDisplayRegistration?.SetTextRequest(lines);
            }
        }

        private static List<string> SplitIntoLines(string text, int width, bool wrapWords)
        {
            var lines = new List<string>();
            foreach (var paragraph in (text ?? string.Empty).Split('\n'))
            {
                // Trimming the carriage return makes CRLF text split the same way as LF text.
                string rest = paragraph.TrimEnd('\r');
                // This is a do loop, so an empty paragraph still adds one empty line and blank
                // lines in the text are kept.
                do
                {
                    // With a width of 0 or less, cut is 0, so each paragraph adds one empty line
                    // and the loop stops after it.
                    int cut = Math.Min(width, rest.Length);
                    if (wrapWords && cut < rest.Length)
                    {
                        // Searches backward from index cut, so a space just past the width still
                        // counts; a space at index 0 is ignored and the line is cut hard. Example,
                        // width 10 and "hello big world": the space at index 9 gives "hello big"
                        // and then "world".
                        int space = rest.LastIndexOf(' ', cut);
                        cut = space > 0 ? space : cut;
                    }
                    lines.Add(rest.Substring(0, cut));
                    rest = wrapWords ? rest.Substring(cut).TrimStart(' ') : rest.Substring(cut);
                }
                while (rest.Length > 0 && width > 0);
            }
            return lines;
        }
    }
}
