using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    //  The small character display of a device and its buttons (info.EmbeddedDisplay): the controller registered last
    //  holds it, its lines are written to the display, and the buttons go to it
    public class EmbeddedDisplayManager
    {
        private readonly object mLock = new object();
        private readonly Action<string[]> mWriteLines;
        private readonly List<Registration> mRegistrations = new List<Registration>();

        /// <param name="writeLines">writes the lines (each DisplayColumns wide) to the display</param>
        public EmbeddedDisplayManager(int displayLines, int displayColumns, Action<string[]> writeLines)
        {
            DisplayLines = displayLines;
            DisplayColumns = displayColumns;
            mWriteLines = writeLines;
        }

        public int DisplayLines { get; }
        public int DisplayColumns { get; }
        public char LeftArrow => '◀';
        public char RightArrow => '▶';
        public char UpArrow => '▲';
        public char DownArrow => '▼';
        public char SelectIcon => '►';
        public char LockIcon => '⊘';
        public char BlockIcon => '█';

        /// <summary>
        /// The text cut or padded to fill a line, with endCap at its right end
        /// </summary>
        public string TrimLineToFit(string text, string endCap = null)
        {
            endCap = endCap ?? string.Empty;
            int width = Math.Max(0, DisplayColumns - endCap.Length);
            text = text ?? string.Empty;
            return (text.Length > width ? text.Substring(0, width) : text.PadRight(width)) + endCap;
        }

        public Registration RegisterForControl(IEmbeddedDisplayController controller)
        {
            var registration = new Registration(this, controller);
            lock (mLock)
            {
                mRegistrations.Add(registration);
            }
            return registration;
        }

        /// <returns>true when the controller holding the display handled the button</returns>
        public bool ButtonPressed(EmbeddedDisplayButtons button)
        {
            Registration top;
            lock (mLock)
            {
                top = mRegistrations.LastOrDefault();
            }
            return top?.Controller.OnButtonPressed(button) ?? false;
        }

        private void Show(Registration registration)
        {
            string[] lines;
            lock (mLock)
            {
                if (mRegistrations.LastOrDefault() != registration || registration.Lines == null)
                {
                    return;
                }
                lines = Enumerable.Range(0, DisplayLines).Select(i => TrimLineToFit(i < registration.Lines.Length ? registration.Lines[i] : null)).ToArray();
            }
            Write(lines);
        }

        private void Write(string[] lines)
        {
            try
            {
                mWriteLines?.Invoke(lines);
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        private void Remove(Registration registration)
        {
            Registration top;
            lock (mLock)
            {
                if (!mRegistrations.Remove(registration))
                {
                    return;
                }
                top = mRegistrations.LastOrDefault();
            }
            if (top != null)
            {
                Show(top);
            }
            else
            {
                Write(Enumerable.Repeat(TrimLineToFit(null), DisplayLines).ToArray());
            }
        }

        //  A controller's hold on the display, until disposed
        public class Registration : IDisposable
        {
            private readonly EmbeddedDisplayManager mManager;

            internal Registration(EmbeddedDisplayManager manager, IEmbeddedDisplayController controller)
            {
                mManager = manager;
                Controller = controller;
            }

            public IEmbeddedDisplayController Controller { get; }
            internal string[] Lines { get; private set; }

            /// <summary>
            /// The lines this controller wants shown; they show while it holds the display, and again when it gets it back
            /// </summary>
            public void SetTextRequest(string[] lines)
            {
                Lines = lines?.ToArray();
                mManager.Show(this);
            }

            public void Dispose()
            {
                mManager.Remove(this);
            }
        }
    }
}
