using Common;
using System;
using System.IO;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using GuiShared.ServiceInterface;
using Enums = ToolControlSystem.Enums;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace GuiShared.FileManagement
{
    /// <summary>
    /// Loads a file for an IFileGetter, first from local disk and otherwise from the service.
    /// </summary>
    public static class FileGetter
    {
        /// <summary>
        /// Executes the given File Getter
        /// </summary>
        /// <param name="getter">File getter to execute</param>
        /// <param name="filePathOverride">Specific file path to use if desired instead of the default Locator</param>
        /// <returns>bool indicating whether or not it acquired the file from the service</returns>
        /// <exception cref="ToolControlException">Can be thrown for a number of reasons</exception>
        public static bool ExecuteGetter(IFileGetter getter, string filePathOverride = null)
        {
            // Checked first because both the locator and the service request are built from
            // FileInfo.
            if (getter.FileInfo == null)
                throw new ArgumentNullException(nameof(getter.FileInfo));

            string filePath = filePathOverride;
            FileTypesLocator locator = null;
            // The locator is built only when the override is blank or a service update is forced.
            // Every path that reaches the download below has a locator: with an override and no
            // forced update, the local branch either returns or throws.
            if (getter.ForceServiceUpdate || string.IsNullOrWhiteSpace(filePath))
            {
                locator = new FileTypesLocator(getter.FileInfo);
                // A null FileName leaves just the directory, which File.Exists reports as missing.
                filePath = Path.Combine(locator.Directory, locator.FileName ?? string.Empty);
            }

            //See if it exists locally first and is not being forced to update from the service
            if (!getter.ForceServiceUpdate)
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read))
                        {
                            getter.ProcessStream(fs);
                        }
                        // false means the local copy was used and the service was not contacted.
                        return false;
                    }
                    catch (NotSupportedException e)
                    {
                        Log.Write(Log.Type.ERROR, $"Could not open {filePath}: {e.Message}");
                        if (!string.IsNullOrWhiteSpace(filePathOverride))
                            throw new ToolControlException(new ConditionInfo(Enums.ConditionCodes.FileTypeNotSupported, Enums.ConditionLocations.FileOpen, null));
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                    }
                }

                //If it does not exist or there was a failure to process it
                //and there is a locally specified file path, throw an exception, otherwise, try the service.
                if (!string.IsNullOrWhiteSpace(filePathOverride))
                    throw new ToolControlException(new ConditionInfo(Enums.ConditionCodes.NoFile, Enums.ConditionLocations.FileDownload, null));
            }

            // Downloading needs a stream interface; without one ConnectionNeeded is thrown.
            if (getter.StreamInfo?.StreamInterface != null)
            {
                new ServiceOperationWrapper(null).TryServiceOp_Exception(Enums.ConditionLocations.FileDownload, () =>
                {
                    // A getter may supply its own stream; null means pull from the service.
                    using (Stream fileStream = getter.GetStream() ?? getter.StreamInfo.PullFileFromService(getter.FileInfo))
                    {
                        // read into a Memory Stream so we can then
                        // give it to the getter and then save off the file
                        // (file location and extraction dependent)
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            // Copies in 1 MiB chunks into memory so the same bytes can be
                            // processed and then saved.
                            byte[] buffer = new byte[1024 * 1024];
                            int bytesRead;
                            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                memoryStream.Write(buffer, 0, bytesRead);
                                memoryStream.Flush();
                            }

                            // The memory stream is left at its end here, so ProcessStream must
                            // seek to 0 itself, as LicenseGetter does.
                            getter.ProcessStream(memoryStream);

                            try
                            {
                                // Cleanup runs only if the target directory already exists, and
                                // before the new file is written.
                                if (Directory.Exists(locator.Directory))
                                    getter.Cleanup();
                                // LocalSaveOverride skips writing to disk; the data has still been
                                // processed.
                                if (!getter.LocalSaveOverride)
                                    StreamToFile(memoryStream, locator, getter.ExtractFromZip);
                            }
                            catch (Exception e)
                            {
                                Log.Write(Log.Type.ERROR, $"Failed to save file: {e}");
                                // Any failure in cleanup or saving surfaces as FailedToSaveFile.
                                throw new ToolControlException(new ConditionInfo(Enums.ConditionCodes.FailedToSaveFile, Enums.ConditionLocations.FileDownload, null));
                            }
                            memoryStream.Close();
                        }
                    }
                }, false, false);
                // if we got to here, the file was received from the service- return true to indicate this
                return true;
            }
            else
                throw new ToolControlException(new ConditionInfo(Enums.ConditionCodes.ConnectionNeeded, Enums.ConditionLocations.FileDownload, LocalizedText.GUIStrings.ServiceConnectionRequired));
        }
        /// <summary>
        /// Rewinds because copying and processing left the stream at its end.
        /// </summary>
        static void StreamToFile(Stream theStream, FileTypesLocator locator, bool extractFromZip = false)
        {
            theStream.Seek(0, SeekOrigin.Begin);

            FileReceiver fr = new FileReceiver(
                new FileTransferInfo(locator.FileName, locator.Directory, extractFromZip, 300300),
                null,
                null,
                null);
            fr.Push(theStream);
        }

        /// <summary>
        /// Remove any cached copies of this Getter if it is dependent on the TypeIndex
        /// </summary>
        /// <param name="getter"></param>
        public static void CleanupStaleFilesWithIndex(IFileGetter getter)
        {
            var locator = new FileTypesLocator(getter.FileInfo);
            // Matches files named "<TypeIndex>-*"; each failed delete is logged and skipped so the
            // rest are still removed.
            string[] fileNames = Directory.GetFiles(locator.Directory, $"{getter.FileInfo.TypeIndex}-*");
            foreach (string filePath in fileNames)
            {
                try
                {
                    Log.Write($"Deleting {filePath}");
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }
        }
    }
}
