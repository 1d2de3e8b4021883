using Common;

namespace ToolControlGUI.ToolCrib
{
    //  What a tool scanned in an employee's crib session does: issue it to the employee, or return it (ReturnMode)
    public class SessionToolChangeVM : NotifyPropertyChangedBase
    {
        private bool mReturnMode;

        public bool ReturnMode
        {
            get { return mReturnMode; }
            set
            {
                mReturnMode = value;
                OnPropertyChanged(nameof(ReturnMode));
            }
        }
    }
}
