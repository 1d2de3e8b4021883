/*
 * Push copies one incoming stream into a target directory, either unpacking it as a zip or writing
 * it in chunks to the named file. It then reports progress, completion or failure through the
 * callbacks given at construction.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace ToolControlSystem.FileTransfer
{
    //  Writes a received stream to its file, or unpacks it there when it is a zip
    public class FileReceiver
    {
        private readonly FileTransferInfo mInfo;
        private readonly Action<long> mProgressCallback;
        private readonly Action<string> mCompleteCallback;
        private readonly Action<Exception> mErrorCallback;

        public FileReceiver(FileTransferInfo info, Action<long> progressCallback, Action<string> completeCallback, Action<Exception> errorCallback)
        {
            mInfo = info;
            mProgressCallback = progressCallback;
            mCompleteCallback = completeCallback;
            mErrorCallback = errorCallback;
        }

        public void Push(Stream data)
        {
            try
            {
                Directory.CreateDirectory(mInfo.Directory);
                string path = Path.Combine(mInfo.Directory, mInfo.FileName);
                if (mInfo.ExtractFromZip)
                {
                    // leaveOpen is true, so the caller's stream stays open, and existing files in
                    // the directory are overwritten.
                    using (var archive = new ZipArchive(data, ZipArchiveMode.Read, true))
                    {
                        archive.ExtractToDirectory(mInfo.Directory, true);
                    }
                }
                else
                {
                    using (var file = File.Create(path))
                    {
                        byte[] buffer = new byte[mInfo.ChunkSize];
                        int bytesRead;
                        long total = 0;
                        // Progress is the running total of bytes written: for example, chunks of
                        // 4096, 4096 and 100 bytes report 4096, 8192 and 8292.
                        while ((bytesRead = data.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            file.Write(buffer, 0, bytesRead);
                            total += bytesRead;
                            mProgressCallback?.Invoke(total);
                        }
                    }
                }
                // For a zip, path still names FileName, though the entries were written under
                // their own names.
                mCompleteCallback?.Invoke(path);
            }
            catch (Exception e) when (mErrorCallback != null)
            {
                // With no error callback the filter does not match, and the exception reaches the
                // caller.
                mErrorCallback(e);
            }
        }
    }
}
