using System;
using Common;

namespace ToolControl.Database.DisplayClasses
{
    //  An employee or group and whether it belongs to the other side of a membership; IsVisible when the viewing
    //  employee may see it, CanUpdate when they may change the membership; changing it calls the screen back
    public class ObjectIsMemberDisplay : NotifyPropertyChangedBase
    {
        private readonly Action mMembershipChanged;
        private bool mIsMember;

        public ObjectIsMemberDisplay(int objectId, string objectName, bool isMember, bool isVisible, bool canUpdate, Action membershipChanged)
        {
            ObjectId = objectId;
            ObjectName = objectName;
            mIsMember = isMember;
            IsVisible = isVisible;
            CanUpdate = canUpdate;
            mMembershipChanged = membershipChanged;
        }

        public int ObjectId { get; }
        public string ObjectName { get; }
        public bool IsVisible { get; }
        public bool CanUpdate { get; }

        public bool IsMember
        {
            get { return mIsMember; }
            set
            {
                if (value == mIsMember || !CanUpdate)
                {
                    return;
                }
                mIsMember = value;
                OnPropertyChanged(nameof(IsMember));
                mMembershipChanged?.Invoke();
            }
        }
    }
}
