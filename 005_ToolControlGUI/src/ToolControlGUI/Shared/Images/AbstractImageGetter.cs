/*
 * Gives an image view model its picture, loaded on the first read of ImageSource and cached.
 * mLoadedImage is set only by ProcessStream, the IFileGetter callback, so LoadImage shows a
 * fetched image only when FileGetter's run has passed a stream to it. ProcessStream decodes that
 * stream into a frozen bitmap and keeps its bytes for SaveToFile. If FileInfo is null, or the
 * fetch or decode throws, DefaultImage is shown instead; assigning null to ImageSource makes the
 * next read load again.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common;
using GuiShared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.Images
{
    /// <summary>
    /// An image the service holds (FileInfo), read from this machine's copy or the service through FileGetter,
    /// or from the file the user chose (filePathOverride). Without a file it shows DefaultImage.
    /// </summary>
    public abstract class AbstractImageGetter : IFileGetter
    {
        private readonly string mFilePathOverride;
        /// <summary>
        /// Cached result of LoadImage; null means not loaded yet.
        /// </summary>
        private ImageSource mImageSource;
        /// <summary>
        /// Stays null until a stream decodes, which leaves LoadImage falling back to DefaultImage.
        /// </summary>
        private BitmapImage mLoadedImage;
        /// <summary>
        /// The raw file bytes are kept beside the bitmap so SaveToFile can write the file
        /// unchanged.
        /// </summary>
        private byte[] mImageData;

        protected AbstractImageGetter(IStreamingInfo streamInfo, string filePathOverride)
        {
            StreamInfo = streamInfo;
            mFilePathOverride = filePathOverride;
        }

        protected abstract ImageSource DefaultImage { get; }

        public IStreamingInfo StreamInfo { get; }
        public WcfFileTransferRequest FileInfo { get; protected set; }
        public bool ExtractFromZip => false;
        public bool ForceServiceUpdate => false;
        public bool LocalSaveOverride => mFilePathOverride != null;
        public bool InvalidImageFile { get; private set; }

        public ImageSource ImageSource
        {
            get
            {
                if (mImageSource == null)
                {
                    // Whatever LoadImage returns is cached, including DefaultImage after a
                    // failure.
                    mImageSource = LoadImage();
                }
                return mImageSource;
            }
            protected set
            {
                mImageSource = value;
                // Clearing drops the decoded bitmap and its bytes, so the next read of ImageSource
                // fetches and decodes again.
                if (value == null)
                {
                    mLoadedImage = null;
                    mImageData = null;
                }
            }
        }

        private ImageSource LoadImage()
        {
            // The flag is reset at each load so that it reflects only this attempt.
            InvalidImageFile = false;
            if (FileInfo != null)
            {
                try
                {
                    FileGetter.ExecuteGetter(this, mFilePathOverride);
                }
                catch (Exception e)
                {
                    // A failure is logged, not thrown, and the default image is shown.
                    Log.Write(Log.Type.Warning, $"Could not get image {FileInfo.LogInfo()}: {e.Message}");
                }
            }
            return (ImageSource)mLoadedImage ?? DefaultImage;
        }

        public void SaveToFile(string path)
        {
            // Reading ImageSource here triggers a load if none has happened yet; with only the
            // default image the bytes are null and NoFile is thrown.
            if (ImageSource == null || mImageData == null)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.NoFile, ConditionLocations.FileDownload, null));
            }
            File.WriteAllBytes(path, mImageData);
        }

        public Stream GetStream()
        {
            return null;
        }

        public void ProcessStream(Stream theStream)
        {
            // The stream is read from its start, so it must be seekable.
            theStream.Seek(0, SeekOrigin.Begin);
            using (var data = new MemoryStream())
            {
                theStream.CopyTo(data);
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad decodes the whole image during EndInit so the bitmap does not keep
                    // needing its stream; Freeze makes it read-only and usable from other threads.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = new MemoryStream(data.ToArray());
                    bitmap.EndInit();
                    bitmap.Freeze();
                    mLoadedImage = bitmap;
                    // The bytes are stored only after decoding succeeded, so an invalid file
                    // leaves the earlier values in place.
                    mImageData = data.ToArray();
                }
                catch (Exception)
                {
                    // The flag is set before rethrowing, so LoadImage's catch logs the error and
                    // callers can tell a bad file from a missing one.
                    InvalidImageFile = true;
                    throw;
                }
            }
        }

        public void Cleanup()
        {
            // A FileInfo whose TypeIndex is zero leaves stale files alone.
            if (FileInfo.TypeIndex != 0)
            {
                FileGetter.CleanupStaleFilesWithIndex(this);
            }
        }
    }
}
