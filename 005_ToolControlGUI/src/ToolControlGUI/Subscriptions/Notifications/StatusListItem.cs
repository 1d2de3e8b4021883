/*
 * Bindable check-list row for one status type. The edit overlay builds one row per status for
 * email and one for text, then collects the Ids of the rows whose IsChecked is true.
 */
using Common;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public class StatusListItem : NotifyPropertyChangedBase
    {
        private bool mIsChecked;
        /// <summary>
        /// Every set raises the change, even when the value is unchanged.
        /// </summary>
        public bool IsChecked
        {
            get { return mIsChecked; }
            set
            {
                mIsChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        private int mId;
        public int Id
        {
            get { return mId; }
            set
            {
                mId = value;
                OnPropertyChanged("Id");
            }
        }

        private string mDisplayName;
        public string DisplayName
        {
            get { return mDisplayName; }
            set
            {
                mDisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }
    }
}
