/*
 * Holds a simulated LED's on state; setting IsOn raises a change notification only when the value
 * actually changes.
 */
using Common;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    public class TambourLedMock : NotifyPropertyChangedBase
    {
        private bool mIsOn;

        public bool IsOn
        {
            get => mIsOn;
            set
            {
                if (mIsOn == value)
                    return;
                mIsOn = value;
                OnPropertyChanged(nameof(IsOn));
            }
        }
    }
}
