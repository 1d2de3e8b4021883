/*
 * Fetches the device key file from the service into its local location, or deletes that local
 * file, wrapping failures as ToolControlException. Both static methods get the path from
 * FileTypesLocator for the device-key file type, and the download builds a transfer request for
 * that same type.
 */
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System;
using System.IO;
using FileTransfer = ToolControlSystem.FileTransfer;

namespace GuiShared.ServiceInterface
{
    public class DeviceKeyGetter
    {
        private const FileTypes mType = FileTypes.DeviceKey;

        /// <param name="streamInfo">can be null</param>
        public static void DownloadFromService(IStreamingInfo streamInfo)
        {
            try
            {
                string filePath = GetFilePath();
                if(File.Exists(filePath))
                    Common.Log.Write("Already exists");
                else
                {
                    Common.Log.Write("Downloading");
                    DeviceFileTransferrer.PerformFileTransferRequest(GetRequest(downloadFromService: true), streamInfo);
                }
            }
            catch(ToolControlException) { throw; }
            catch(Exception e)
            {
                Common.Log.Write(e);
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedError, ConditionLocations.GuiSharedDeviceKeyGetterDownloadFromService));
            }
        }

        public static void Delete()
        {
            try
            {
                string filePath = GetFilePath();
                // File.Delete does not throw when the file is already absent, so deleting twice is
                // harmless.
                File.Delete(filePath);
            }
            catch(Exception e)
            {
                Common.Log.Write(e);
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedError, ConditionLocations.GuiSharedDeviceKeyGetterDelete));
            }
        }

        private static string GetFilePath()
        {
            return new FileTransfer.FileTypesLocator(mType).FullPath;
        }

        private static WcfFileTransferRequest GetRequest(bool downloadFromService = false)
        {
            return new WcfFileTransferRequest()
            {
                Type = mType,
                DownloadFromService = downloadFromService,
            };
        }
    }
}
