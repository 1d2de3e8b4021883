/*
 * Editing panel for a single verification's name, description, dual-user flag and image.
 * ChangeSelection loads a verification from the database and CreateNew makes a blank one. Both set
 * edit permission from the permissions array first, and through the Verification setter they reset
 * any pending image and refresh every bound field. Edits write straight into the held
 * WcfVerification and raise Changed. A picked image is checked before it replaces the shown one.
 * GetUpdate returns that same object.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        private WcfVerification mVerification;
        private ImageSource mImageSource;
        private bool mCanEditInfo;
        private bool mIsNew;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public VerificationInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            // Enabled only while a verification is loaded and the user may edit it.
            ChangeImageCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChangePhotoCommand, HandlerType.Gui)
            {
                CanExecuteDelegate = x => mVerification != null && CanEditInfo,
                ExecuteDelegate = x => new FilePickerOverlayVM(GUIStrings.SelectNewValue + ": " + GUIStrings.VerificationImage, FilePickerTypes.OpenFile, true, OnNewImageSelected, mInfo).Launch()
            };
        }

        public ICommand ChangeImageCommand { get; }

        public WcfVerification Verification
        {
            get => mVerification;
            private set
            {
                mVerification = value;
                // Replacing the verification drops any picked but unsaved image path, so a path
                // chosen for one item is not carried over to the next.
                NewImageFilePath = null;
                ImageSource = new VerificationImageGetter(value, mInfo).ImageSource;
                OnPropertyChanged(nameof(Verification));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Description));
                // The field properties read through mVerification, so they are re-announced
                // whenever it is replaced.
                OnPropertyChanged(nameof(DualUserVerify));
            }
        }

        public string NewImageFilePath { get; private set; }

        public ImageSource ImageSource
        {
            get => mImageSource;
            private set
            {
                mImageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        public string Name
        {
            get => mVerification?.Name;
            set
            {
                // Unlike the getter, this setter has no null check and requires a loaded
                // verification; the same holds for Description and DualUserVerify.
                mVerification.Name = value;
                OnEdited(nameof(Name));
            }
        }

        public string Description
        {
            get => mVerification?.Description;
            set
            {
                mVerification.Description = value;
                OnEdited(nameof(Description));
            }
        }

        public bool DualUserVerify
        {
            // With no verification loaded this reads as false.
            get => mVerification?.DualUserVerify == true;
            set
            {
                mVerification.DualUserVerify = value;
                OnEdited(nameof(DualUserVerify));
            }
        }

        public bool CanEditInfo
        {
            get => mCanEditInfo;
            private set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        public bool IsNew
        {
            get => mIsNew;
            private set
            {
                mIsNew = value;
                OnPropertyChanged(nameof(IsNew));
            }
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            // A null permissions array or a false entry at the VerificationsEdit index leaves
            // editing off.
            CanEditInfo = permissions?[(int)Permissions.VerificationsEdit] == true;
            IsNew = false;
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                Verification = new WcfVerificationGetter(con).GetByPrimaryKey(id);
            }
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            CanEditInfo = permissions?[(int)Permissions.VerificationsEdit] == true;
            // Name and description start as empty strings, not null.
            Verification = new WcfVerification { Id = -1, Name = string.Empty, Description = string.Empty };
            IsNew = true;
        }

        //  A new verification's custom text (a Verifications row names one) is its name, as the default verification's is
        public WcfVerification GetUpdate()
        {
            // Custom text is created only when missing, so an existing one is kept even after the
            // name is edited.
            if (mVerification.CustomText == null)
            {
                mVerification.CustomText = new WcfCustomText(mVerification.Name);
            }
            return mVerification;
        }

        private void OnNewImageSelected(string path)
        {
            // A null path leaves the image and all state unchanged.
            if (path == null)
            {
                return;
            }
            Log.Write("User selected verification image " + path);
            // The getter is given the picked path, so the file is loaded and checked before
            // anything is changed.
            var getter = new VerificationImageGetter(mVerification, mInfo, path);
            var image = getter.ImageSource;
            // On an invalid file, an error overlay is shown and the current image, timestamp and
            // path stay as they were.
            if (getter.InvalidImageFile)
            {
                new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.ImageFileFormatInvalid, ConditionLocations.ChangePhotoCommand, GUIStrings.ImageFileFormatErrorMessage), mInfo).Launch();
                return;
            }
            ImageSource = image;
            // Stamped in UTC only after the picked file has passed the check.
            mVerification.ImageUpdated = DateTimeTrimmer.TrimToSeconds(DateTime.UtcNow);
            NewImageFilePath = path;
            Changed?.Invoke();
        }

        private void OnEdited(string propertyName)
        {
            OnPropertyChanged(propertyName);
            // Every field edit both notifies its binding and raises Changed for any listener.
            Changed?.Invoke();
        }

        public void Dispose()
        {
            // Dispose only drops the held verification reference.
            mVerification = null;
        }
    }
}
