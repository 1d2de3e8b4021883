/*
 * Lists, adds and opens the service-held attachments of one selected object inside an object
 * editor. ChangeSelection records the object id and the caller's permission array, derives CanEdit
 * from the entry for the type's edit permission, and reloads the list. CreateNew clears everything
 * for an object that has no id yet. Refresh pulls all the names as one UTF-8 text stream and lists
 * them sorted. Adding pushes the chosen file and then refreshes; opening downloads the file into a
 * per-object folder under the temp path and hands it to the shell. Import launches the bulk
 * AttachmentImporter for the same object type.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.FileManagement;
using GuiShared.ServiceInterface;
using Microsoft.Win32;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlSystem.Wcf.WcfAttachmentInfoTransferRequest;

namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    //  The files attached to the selected object, kept by the service: listed, added, opened
    public class AttachmentsVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        protected readonly IDisplayManagerInfo mInfo;
        private readonly ObjectTypes mObjectType;
        /// <summary>
        /// -1 means no saved object is selected; AddCommand and Refresh both check for a negative
        /// id.
        /// </summary>
        private int mSelectedId = -1;
        private bool mCanEdit;
        private string mSelectedAttachment;
        /// <summary>
        /// Indexed by the numeric value of a Permissions member, and also handed to the importer.
        /// </summary>
        private bool[] mPermissions;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public AttachmentsVM(IDisplayManagerInfo info, ObjectTypes objectType, bool supportsImport = true)
        {
            mInfo = info;
            mObjectType = objectType;
            SupportsImport = supportsImport;
            // Adding needs edit rights and a saved object, so an object created through CreateNew
            // (id -1) cannot get attachments.
            AddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AttachmentAdd, HandlerType.Standard, true)
            {
                CanExecuteDelegate = x => mCanEdit && mSelectedId >= 0,
                ExecuteDelegate = x => AddExecute()
            };
            // Opening is offered whenever an attachment name is selected.
            OpenCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FileOpen, HandlerType.Standard, true)
            {
                CanExecuteDelegate = x => mSelectedAttachment != null,
                ExecuteDelegate = x => OpenExecute()
            };
            // Import depends only on import support and edit rights, not on a selected object.
            ImportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ImportExecuteError, HandlerType.Standard, true)
            {
                CanExecuteDelegate = x => SupportsImport && mCanEdit,
                ExecuteDelegate = x => ImporterLauncher(mObjectType, mPermissions)
            };
        }

        public AttachmentsVM(IDisplayManagerInfo info, ObjectTypes objectType, int? selectedId, bool[] permissions, bool supportsImport)
            : this(info, objectType, supportsImport)
        {
            // Without an id nothing is loaded, and the view model stays empty with CanEdit false.
            if (selectedId.HasValue)
            {
                ChangeSelection(selectedId.Value, permissions);
            }
        }

        public virtual Permissions EditPermission => GetEditPermission(mObjectType);

        /// <summary>
        /// Only these four object types have an edit permission. Any other type throws here, and
        /// therefore also in EditPermission and the importer.
        /// </summary>
        public static Permissions GetEditPermission(ObjectTypes objectType)
        {
            switch (objectType)
            {
                case ObjectTypes.Employees:
                    return Permissions.EmployeeInfoEdit;
                case ObjectTypes.Group:
                    return Permissions.GroupInfoEdit;
                case ObjectTypes.MasterTool:
                    return Permissions.MasterToolsEdit;
                case ObjectTypes.Tool:
                    return Permissions.ToolCanEditInfo;
                default:
                    throw new NotSupportedException(objectType.ToString());
            }
        }

        public bool SupportsImport { get; }
        public ObservableCollection<string> Attachments { get; } = new ObservableCollection<string>();
        public ICommand AddCommand { get; }
        public ICommand OpenCommand { get; }
        public ICommand ImportCommand { get; }

        public bool CanEdit
        {
            get => mCanEdit;
            private set
            {
                mCanEdit = value;
                OnPropertyChanged(nameof(CanEdit));
            }
        }

        public string SelectedAttachment
        {
            get => mSelectedAttachment;
            set
            {
                mSelectedAttachment = value;
                OnPropertyChanged(nameof(SelectedAttachment));
            }
        }

        public virtual void ChangeSelection(int id, bool[] permissions)
        {
            mSelectedId = id;
            mPermissions = permissions;
            // A null array means no editing. Otherwise the entry at the permission's numeric value
            // decides; for example, a Tool reads permissions[(int)Permissions.ToolCanEditInfo].
            CanEdit = permissions != null && permissions[(int)EditPermission];
            // Loading goes through the error handler under the FileDownload location.
            mInfo.ErrorHandlerFactory(Refresh, ConditionLocations.FileDownload, HandlerType.Standard);
        }

        public virtual void CreateNew(int homeLocationId, bool[] permissions)
        {
            mSelectedId = -1;
            mPermissions = permissions;
            CanEdit = permissions != null && permissions[(int)EditPermission];
            // The list is cleared without any service call, because an object without an id has
            // nothing attached yet.
            Attachments.Clear();
        }

        /// <summary>Attaches files to objects of the type in bulk, from a list of object ids and file paths</summary>
        protected virtual void ImporterLauncher(ObjectTypes objectType, bool[] permissions)
        {
            new AttachmentImporter(mInfo, objectType).StartImportProcessWithPermissionsCheck(permissions);
        }

        private void Refresh()
        {
            // The list and selection are cleared before the guard, so an unselected object or a
            // missing stream interface shows an empty list rather than the previous object's
            // files.
            Attachments.Clear();
            SelectedAttachment = null;
            if (mSelectedId < 0 || mInfo.StreamInterface == null)
            {
                return;
            }
            var names = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
            {
                using (var reader = new StreamReader(mInfo.PullFileFromService(new WcfAttachmentInfoTransferRequest(mObjectType, mSelectedId)), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            });
            // The text is split at every CR or LF with empty pieces dropped, so both CRLF and LF
            // endings give one name per line. For example, "b.pdf\r\na.txt\r\n" lists a.txt and
            // then b.pdf.
            foreach (var name in names.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(n => n))
            {
                Attachments.Add(name);
            }
        }

        private void AddExecute()
        {
            var dialog = new OpenFileDialog();
            // ShowDialog returns a nullable bool, and only true means a file was chosen;
            // cancelling does nothing.
            if (dialog.ShowDialog() == true)
            {
                var fileName = Path.GetFileName(dialog.FileName);
                Log.Write($"Attaching {fileName} to {mObjectType} {mSelectedId}");
                // The upload is named by the file name only, and the full path is used just as the
                // source to read from. The refresh that follows shows the new entry.
                new BaseFilePusher(new WcfAttachmentInfoTransferRequest(mObjectType, mSelectedId, fileName), dialog.FileName, mInfo).Push();
                Refresh();
            }
        }

        private void OpenExecute()
        {
            // Each object type and id gets its own folder under the temp path, so same-named
            // attachments of different objects land in separate places. CreateDirectory does
            // nothing if the folder already exists.
            var directory = Path.Combine(Path.GetTempPath(), "ToolControl", "Attachments", mObjectType.ToString(), mSelectedId.ToString());
            Directory.CreateDirectory(directory);
            // Only the last path part of the attachment name is used in the local path.
            var filePath = Path.Combine(directory, Path.GetFileName(mSelectedAttachment));
            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
            {
                using (var stream = mInfo.PullFileFromService(new WcfAttachmentInfoTransferRequest(mObjectType, mSelectedId, mSelectedAttachment)))
                using (var file = File.Create(filePath))
                {
                    // File.Create overwrites an earlier download of the same file.
                    stream.CopyTo(file);
                }
            });
            Log.Write($"Opening {filePath}");
            // UseShellExecute opens the file with whatever program Windows associates with its
            // extension.
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }

        public virtual void Dispose()
        {
        }
    }
}
