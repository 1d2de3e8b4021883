/*
 * Loads one master tool, with every unit and verification, over a single database connection and
 * tracks edits to it. ChangeSelection and CreateNew both go through Load, which sets the edit
 * right, reads the lists and then assigns MasterTool. That setter moves the property-change
 * handler to the new object, clears the changed flag and the pending image path, and rebuilds the
 * image. The caller saves by taking GetUpdate, which is the same edited object, plus
 * NewImageFilePath when a new image was picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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

namespace ToolControlGUI.MasterTools
{
    //  The selected master tool's own fields, its image, its issue unit and verifications
    public class MasterToolInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        private WcfMasterTool mMasterTool;
        private ImageSource mMasterToolImageSource;
        private bool mCanEditInfo;
        private bool mIsNew;
        private bool mIsChanged;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public MasterToolInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            // Enabled only while a tool is loaded and editing is allowed; the picker hands the
            // chosen path to OnNewImageSelected.
            ChangeImageCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ChangePhotoCommand, HandlerType.Gui)
            {
                CanExecuteDelegate = x => mMasterTool != null && CanEditInfo,
                ExecuteDelegate = x => new FilePickerOverlayVM(GUIStrings.SelectNewValue, FilePickerTypes.OpenFile, true, OnNewImageSelected, mInfo).Launch()
            };
        }

        public WcfMasterTool MasterTool
        {
            get => mMasterTool;
            private set
            {
                // The old object's handler is removed first, so edits to a tool no longer shown
                // cannot raise Changed.
                if (mMasterTool != null)
                {
                    RemovePropertyChangeHandler(mMasterTool);
                }
                mMasterTool = value;
                mIsChanged = false;
                // A newly loaded tool starts unchanged and without a pending image file carried
                // over from the previous one.
                NewImageFilePath = null;
                if (mMasterTool != null)
                {
                    AddPropertyChangeHandler(mMasterTool, OnMasterToolEdited);
                }
                MasterToolImageSource = new MasterToolImageGetter(value, mInfo).ImageSource;
                OnPropertyChanged(nameof(MasterTool));
            }
        }

        public string NewImageFilePath { get; private set; }

        public ImageSource MasterToolImageSource
        {
            get => mMasterToolImageSource;
            private set
            {
                mMasterToolImageSource = value;
                OnPropertyChanged(nameof(MasterToolImageSource));
            }
        }

        public List<WcfUnit> Units { get; private set; } = new List<WcfUnit>();
        public List<WcfVerification> Verifications { get; private set; } = new List<WcfVerification>();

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

        public ICommand ChangeImageCommand { get; }

        public void ChangeSelection(int id, bool[] permissions)
        {
            IsNew = false;
            Load(permissions, con => new WcfMasterToolGetter(con, mInfo.UserDefinedFieldCache).GetByPrimaryKey(id));
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            // A new tool exists only in memory, with Id -1 and an empty part number and
            // description, though Units and Verifications are still read from the database.
            Load(permissions, con => new WcfMasterTool { Id = -1, PartNumber = string.Empty, Description = string.Empty });
            IsNew = true;
        }

        public WcfMasterTool GetUpdate()
        {
            return mMasterTool;
        }

        //  The user-defined field slots the master tool carries
        public int[] GetUdfIndecesArray()
        {
            // One index per slot, starting at zero: a tool with 3 user-defined fields gives [0, 1,
            // 2], and no tool or no field array gives an empty array.
            return Enumerable.Range(0, mMasterTool?.UserDefinedFields?.Length ?? 0).ToArray();
        }

        private void Load(bool[] permissions, Func<System.Data.Common.DbConnection, WcfMasterTool> masterToolGetter)
        {
            // Null permissions mean no edit right; otherwise the flag at the MasterToolsEdit
            // position decides.
            CanEditInfo = permissions?[(int)Permissions.MasterToolsEdit] == true;
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                Units = new WcfUnitGetter(con).GetAll();
                Verifications = new WcfVerificationGetter(con).GetAll();
                // The getter runs on the still-open connection after the lists. MasterTool raises
                // its own notification, while Units and Verifications are announced once the
                // connection is closed.
                MasterTool = masterToolGetter(con);
            }
            OnPropertyChanged(nameof(Units));
            OnPropertyChanged(nameof(Verifications));
        }

        private void OnMasterToolEdited()
        {
            // Only the first edit after a load raises Changed; the flag is cleared whenever
            // MasterTool is assigned.
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        private void OnNewImageSelected(string path)
        {
            if (path == null)
            {
                return;
            }
            Log.Write("User selected master tool image " + path);
            var getter = new MasterToolImageGetter(mMasterTool, mInfo, path);
            var image = getter.ImageSource;
            // An unreadable image shows an error and leaves the current image, the ImageUpdated
            // stamp and NewImageFilePath as they were.
            if (getter.InvalidImageFile)
            {
                new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.ImageFileFormatInvalid, ConditionLocations.ChangePhotoCommand, GUIStrings.ImageFileFormatErrorMessage), mInfo).Launch();
                return;
            }
            MasterToolImageSource = image;
            mMasterTool.ImageUpdated = DateTimeTrimmer.TrimToSeconds(DateTime.UtcNow);
            NewImageFilePath = path;
        }

        public void Dispose()
        {
            // Clearing MasterTool detaches the edit handler from the last loaded tool.
            MasterTool = null;
        }
    }
}
