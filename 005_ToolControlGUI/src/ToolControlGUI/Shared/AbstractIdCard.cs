/*
 * Base for the card at the top of an editor. A subclass loads its object in the protected
 * ChangeSelection or CreateNew, and the public versions then call Refresh. Refresh fetches both
 * images and announces DisplayName, SubName, Image and MiniImage so bound views reread them.
 */
using System;
using System.Windows.Media;
using Common;
using ToolControlGUI.AdminClient;

namespace ToolControlGUI.Shared
{
    //  The card at the top of an editor: the selected object's name, a second line, its image
    public abstract class AbstractIdCard : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        protected readonly IDisplayManagerInfo mInfo;
        private ImageSource mImage;
        private ImageSource mMiniImage;
        private string mAdditionalInfo;

        public event Action Changed;
        public event Action ConflictingUpdate;

        protected AbstractIdCard(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        public abstract string DisplayName { get; }
        public abstract string SubName { get; }

        /// <summary>
        /// Images are cached by Refresh rather than fetched on each read, so they change only when
        /// Refresh runs.
        /// </summary>
        public ImageSource Image => mImage;
        public ImageSource MiniImage => mMiniImage;

        public string AdditionalInfo
        {
            get => mAdditionalInfo;
            set
            {
                mAdditionalInfo = value;
                // AdditionalInfo is set from outside and is not touched by Refresh.
                OnPropertyChanged(nameof(AdditionalInfo));
            }
        }

        protected abstract ImageSource GetImage();
        protected abstract ImageSource GetMiniImage();
        protected abstract void ChangeSelection(int id);
        protected abstract void CreateNew(int homeLocationId);

        public void ChangeSelection(int id, bool[] permissions)
        {
            // The subclass must load its object first, because Refresh reads it through GetImage,
            // GetMiniImage and the name properties.
            ChangeSelection(id);
            Refresh();
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            CreateNew(homeLocationId);
            Refresh();
        }

        public void Refresh()
        {
            mImage = GetImage();
            mMiniImage = GetMiniImage();
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(SubName));
            OnPropertyChanged(nameof(Image));
            OnPropertyChanged(nameof(MiniImage));
        }

        public virtual void Dispose()
        {
        }
    }
}
