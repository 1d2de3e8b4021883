/*
 * Pairs a brush with its text for a door legend; both are fixed, while the hidden flag can change
 * and notify bindings.
 */
using System.Windows.Media;
using Common;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    //  One colour of a compartment display's legend and what it means
    public class LegendItem : NotifyPropertyChangedBase
    {
        private bool mIsHidden;

        public LegendItem(Brush brush, string description, bool isHidden = false)
        {
            Brush = brush;
            Description = description;
            mIsHidden = isHidden;
        }

        public Brush Brush { get; }
        public string Description { get; }

        public bool IsHidden
        {
            get { return mIsHidden; }
            set
            {
                // Setting the same value again raises no change notice.
                if (mIsHidden != value)
                {
                    mIsHidden = value;
                    OnPropertyChanged(nameof(IsHidden));
                }
            }
        }
    }
}
