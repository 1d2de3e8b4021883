using System;
using Common;
using GuiShared.ViewModels;
using Microsoft.Win32;

namespace ToolControlGUI.Shared.FileManagement
{
    //  Asks the user for a file: OpenFile picks one to read, Spreadsheet and Image a path to save to
    public class FilePickerOverlayVM : AbstractOverlayVM
    {
        private readonly string mPrompt;
        private readonly FilePickerTypes mType;
        private readonly bool mInHomeDirectory;
        private readonly Action<string> mCallback;
        private readonly string mDefaultFileName;

        public FilePickerOverlayVM(string prompt, FilePickerTypes type, bool inHomeDirectory, Action<string> callback, IDisplayManagerInfo info, string defaultFileName = null)
            : base(info)
        {
            mPrompt = prompt;
            mType = type;
            mInHomeDirectory = inHomeDirectory;
            mCallback = callback;
            mDefaultFileName = defaultFileName;
        }

        public override void Activate()
        {
            base.Activate();
            FileDialog dialog = mType == FilePickerTypes.OpenFile ? new OpenFileDialog() : new SaveFileDialog();
            dialog.Title = mPrompt;
            dialog.FileName = mDefaultFileName ?? string.Empty;
            dialog.Filter = mType == FilePickerTypes.Spreadsheet ? "Excel (*.xlsx)|*.xlsx"
                : mType == FilePickerTypes.Image ? "Images (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif|*.*|*.*"
                : "*.*|*.*";
            if (mInHomeDirectory)
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
            string path = dialog.ShowDialog() == true ? dialog.FileName : null;
            Log.Write("File picker " + mType + ": " + (path ?? "cancelled"));
            FinishType = path != null ? OverlayFinishTypes.Submitted : OverlayFinishTypes.Cancelled;
            OnFinished();
            mCallback?.Invoke(path);
        }
    }
}
