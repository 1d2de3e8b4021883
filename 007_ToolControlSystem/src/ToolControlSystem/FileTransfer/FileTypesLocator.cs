/*
 * Works out the folder and file name for a file transfer request. It also offers small helpers to
 * create that folder or to clear files from it.
 */
using System;
using System.IO;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.FileTransfer
{
    /// <summary>
    /// Where a file of a transfer request lives on this machine: DataRoot/Type/FileName, or next to
    /// the executable while the executable folder holds the current file. A rooted FileName is used as it is.
    /// </summary>
    public class FileTypesLocator
    {
        /// <summary>
        /// Static and shared by all instances. The Create option makes the system create the local
        /// application data folder if it is missing.
        /// </summary>
        public static string DataRoot { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ToolControl");

        public FileTypesLocator(FileTypes type)
            : this(new WcfFileTransferRequest { Type = type })
        {
        }

        /// <summary>
        /// When asked, copies a default file of the same name from the executable folder into
        /// place. This happens only if no file exists there yet and the default does, so an
        /// existing file is never overwritten.
        /// </summary>
        public FileTypesLocator(FileTypes type, bool restoreFromDefaultIfDoesNotExist)
            : this(type)
        {
            string defaultPath = Path.Combine(AppContext.BaseDirectory, FileName);
            if (restoreFromDefaultIfDoesNotExist && !File.Exists(FullPath) && File.Exists(defaultPath))
            {
                System.IO.Directory.CreateDirectory(Directory);
                File.Copy(defaultPath, FullPath);
            }
        }

        public FileTypesLocator(WcfFileTransferRequest request, string rootDirectory = null, bool executableFolderOutdated = true)
        {
            // Without an explicit name, a request with TypeIndex 3 and TimeStampTicks 100 gets
            // "3-100", while TypeIndex 0 falls back to the type name. A DatabaseFile name with no
            // extension gets ".db" added.
            FileName = request.FileName ?? (request.TypeIndex != 0 ? $"{request.TypeIndex}-{request.TimeStampTicks}" : request.Type.ToString());
            if (request.Type == FileTypes.DatabaseFile && FileName != null && !Path.HasExtension(FileName))
            {
                FileName += ".db";
            }
            // A rooted name keeps its own folder. Otherwise the folder is root/Type when
            // executableFolderOutdated is true and the root itself when it is false. The root
            // defaults to DataRoot in the first case and to the executable folder in the second.
            Directory = Path.IsPathRooted(FileName ?? string.Empty)
                ? Path.GetDirectoryName(FileName)
                : executableFolderOutdated ? Path.Combine(rootDirectory ?? DataRoot, request.Type.ToString()) : rootDirectory ?? AppContext.BaseDirectory;
            FileName = Path.GetFileName(FileName);
        }

        public string Directory { get; }

        public string FileName { get; }

        public string FullPath => Path.Combine(Directory, FileName ?? string.Empty);

        public void CreateDirectoryIfDoesNotExist()
        {
            System.IO.Directory.CreateDirectory(Directory);
        }

        public void DeleteFilesInDirectory(string searchPattern)
        {
            if (System.IO.Directory.Exists(Directory))
            {
                foreach (string file in System.IO.Directory.GetFiles(Directory, searchPattern))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
