using Common;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    //  A choice of a selection list: an id, its text, and whether it is chosen
    public class SelectableScreenObject : NotifyPropertyChangedBase, IScreenObject
    {
        private bool mIsSelected;

        public SelectableScreenObject(int id, string displayName, bool isSelected)
        {
            Id = id;
            DisplayName = displayName;
            mIsSelected = isSelected;
        }

        public int Id { get; }

        public string DisplayName { get; }

        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
