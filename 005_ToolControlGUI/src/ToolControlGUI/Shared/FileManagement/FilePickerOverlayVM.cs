/*
 * Shows a Windows file dialog as soon as the overlay activates, running it through the application
 * dispatcher, then finishes the overlay and passes the picked path, or null, to the callback.
 * OpenFile gets an open dialog; Spreadsheet and Image get a save dialog filtered to their file
 * types.
 */
using System;
using Common;
using Microsoft.Win32;

namespace ToolControlGUI.Shared.FileManagement
{
    public enum FilePickerTypes
    {
        OpenFile,
        Spreadsheet,
        Image,
    }

    //  Asks for a file: one to open (OpenFile), or where to save a spreadsheet or an image; the callback gets the path,
    //  or null when cancelled
    public class FilePickerOverlayVM : AbstractOverlayVM
    {
        private readonly Action<string> mCallback;

        public FilePickerOverlayVM(string prompt, FilePickerTypes pickerType, bool inHomeDirectory, Action<string> callback, IDisplayManagerInfo info, string defaultFileName = null)
            : base(info)
        {
            Prompt = prompt;
            PickerType = pickerType;
            InHomeDirectory = inHomeDirectory;
            DefaultFileName = defaultFileName;
            mCallback = callback;
        }

        public string Prompt { get; }
        public FilePickerTypes PickerType { get; }
        public bool InHomeDirectory { get; }
        public string DefaultFileName { get; }

        public override void Activate()
        {
            base.Activate();
            string path = null;
            // Dispatcher.Invoke blocks until the dialog closes, so path is already set when the
            // log line and the callback run.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Every picker type other than OpenFile uses a save dialog.
                FileDialog dialog = PickerType == FilePickerTypes.OpenFile ? (FileDialog)new OpenFileDialog() : new SaveFileDialog();
                dialog.Title = Prompt;
                dialog.FileName = DefaultFileName ?? string.Empty;
                // A filter string alternates descriptions and patterns separated by bars.
                // Spreadsheet allows only .xlsx; Image offers JPEG, PNG or any file; OpenFile
                // allows any file.
                dialog.Filter = PickerType == FilePickerTypes.Spreadsheet ? "Excel (*.xlsx)|*.xlsx"
                    : PickerType == FilePickerTypes.Image ? "JPEG (*.jpg)|*.jpg|PNG (*.png)|*.png|*.*|*.*" : "*.*|*.*";
                if (InHomeDirectory)
                {
                    // The dialog starts in the user's profile folder only when asked to; otherwise
                    // it keeps its own default folder.
                    dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                }
                if (dialog.ShowDialog() == true)
                {
                    path = dialog.FileName;
                }
            });
            Log.Write($"File picked: {path ?? "none"}");
            // The overlay finishes before the callback, as in the colour picker, so the callback
            // sees it already finished.
            OnFinished();
            mCallback?.Invoke(path);
        }
    }
}
