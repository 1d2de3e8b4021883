using System;
using System.Collections.Generic;
using Common;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;

namespace ToolControl.Database.DisplayClasses
{
    //  An employee or group with the profiles the granting employee may give it at one location (the first, id -1, gives none)
    //  and the one it holds there; choosing another one calls the screen back
    public class ObjectProfilePicker : NotifyPropertyChangedBase, IScreenObject
    {
        private readonly Action mSelectionChanged;
        private NameId mSelectedProfile;

        public ObjectProfilePicker(int objectId, string objectName, List<NameId> grantableProfiles, NameId selectedProfile, Action selectionChanged)
        {
            ObjectId = objectId;
            ObjectName = objectName;
            GrantableProfiles = grantableProfiles;
            mSelectedProfile = selectedProfile;
            mSelectionChanged = selectionChanged;
        }

        public int ObjectId { get; }
        public string ObjectName { get; }
        public int Id => ObjectId;
        public string DisplayName => ObjectName;
        public List<NameId> GrantableProfiles { get; }

        public NameId SelectedProfile
        {
            get { return mSelectedProfile; }
            set
            {
                if (value == null || value.Id == mSelectedProfile?.Id)
                {
                    return;
                }
                mSelectedProfile = value;
                OnPropertyChanged(nameof(SelectedProfile));
                mSelectionChanged?.Invoke();
            }
        }
    }
}
