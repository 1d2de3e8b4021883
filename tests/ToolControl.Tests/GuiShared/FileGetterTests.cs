/*
 * Acts as both the streaming info and the stream service for a BadgeScannerConfigFileGetter,
 * serving three fixed bytes and counting downloads. The static FileTypesLocator.DataRoot points to
 * a fresh temp folder for each test. Dispose restores the previous root and deletes the folder, so
 * no saved copy carries over to another test.
 */
using System;
using System.IO;
using GuiShared.BadgeScanners;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  The service's stream side as the server answers a download: the file's bytes for the request and token
    public class FileGetterTests : IStreamingInfo, IFileStreamService, IDisposable
    {
        /// <summary>
        /// Unique for each instance, so the getter starts with no saved copy.
        /// </summary>
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "FileGetterTests-" + Guid.NewGuid().ToString("N"));
        private readonly string mPreviousRoot = FileTypesLocator.DataRoot;
        private int mDownloads;

        public IFileStreamService StreamInterface => this;
        public string StreamToken => "token-1";

        public Stream DownloadFile(WcfFileTransferRequest request, string token)
        {
            // Checks that the getter passes along the token from StreamToken.
            Assert.Equal("token-1", token);
            mDownloads++;
            return new MemoryStream(new byte[] { 1, 2, 3 });
        }

        public Stream DbStream(WcfDbStreamRequest request, string token) => throw new NotSupportedException();
        public void UploadFile(FileUploadMessage upload) => throw new NotSupportedException();

        public FileGetterTests()
        {
            FileTypesLocator.DataRoot = mRoot;
        }

        public void Dispose()
        {
            FileTypesLocator.DataRoot = mPreviousRoot;
            Directory.Delete(mRoot, true);
        }

        [Fact]
        public void BadgeScannerConfig_IsDownloadedOnce_ThenReadFromTheSavedCopy()
        {
            var getter = new BadgeScannerConfigFileGetter(new WcfBadgeScannerFormat(), this);
            getter.Execute();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(new FileTypesLocator(getter.FileInfo).FullPath));

            new BadgeScannerConfigFileGetter(new WcfBadgeScannerFormat(), this).Execute();
            // The second getter finds the saved file, so the service was asked only once.
            Assert.Equal(1, mDownloads);
        }
    }
}
