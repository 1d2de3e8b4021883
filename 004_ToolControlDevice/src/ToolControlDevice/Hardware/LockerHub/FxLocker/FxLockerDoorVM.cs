using System.Windows.Media;
using Common;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    //  One door of the locker hub on the compartment display: its address, its compartment and the colour it is shown in
    public class FxLockerDoorVM : NotifyPropertyChangedBase
    {
        private Brush mBackgroundBrush;
        private bool mIsOpen;

        public FxLockerDoorVM(CompartmentDisplay compartment)
        {
            Compartment = compartment;
        }

        public CompartmentDisplay Compartment { get; }

        public int Address => Compartment.Module.Address;

        public string DisplayName => Address.ToString();

        public Brush BackgroundBrush
        {
            get { return mBackgroundBrush; }
            set
            {
                mBackgroundBrush = value;
                OnPropertyChanged(nameof(BackgroundBrush));
            }
        }

        public bool IsOpen
        {
            get { return mIsOpen; }
            set
            {
                mIsOpen = value;
                OnPropertyChanged(nameof(IsOpen));
            }
        }
    }
}
