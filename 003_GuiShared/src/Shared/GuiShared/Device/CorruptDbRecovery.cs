/*
 * Offers a recovery choice after the device database fails to open. A dialog lists two options:
 * restore from the service backup, or shut down to the device recovery screen. The restore path
 * moves the corrupt database out of the way, sets the persisted device-recovery flag and then asks
 * the window to reinitialize. The next initialization therefore starts with no database at the
 * usual path and recovery marked active. The exit path flushes the log and requests a power-off
 * shutdown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using ToolControl.Database;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static Common.Log;

namespace GuiShared.Device
{
    public class CorruptDbRecovery
    {
        private readonly IDeviceInfoBase mDeviceInfo;

        public CorruptDbRecovery(IDeviceInfoBase deviceInfo)
        {
            mDeviceInfo = deviceInfo;
        }

        public void PromptUserForOptions(ConditionInfo initError)
        {
            // The two entries appear in this order. Each lambda runs only when its entry is
            // picked, so nothing changes on disk until the user chooses.
            List<ViewModels.ScreenObjectSelectorDisplay> loadedOptions = new List<ViewModels.ScreenObjectSelectorDisplay>
                {
                    new ViewModels.ScreenObjectSelectorDisplay(
                        GUIStrings.RestoreFromServiceBackup + " (" + GUIStrings.AdminCredentialsRequired + ")",
                        () => RestoreDbFromServiceBackup(),
                        mDeviceInfo
                    ),
                    new ViewModels.ScreenObjectSelectorDisplay(
                        GUIStrings.DeviceRecoveryScreen,
                        () => ExitToDeviceRecoveryScreen(),
                        mDeviceInfo
                    )
                };

            // The message stacks the error text from initError, the corruption notice and the
            // prompt on separate lines.
            ViewModels.DialogMultiButtonVM dialog = new ViewModels.DialogMultiButtonVM(mDeviceInfo, GUIStrings.Error + ": " + initError.ShortDisplay + "\n" + GUIStrings.DeviceDatabaseCorrupted + "\n" + GUIStrings.SelectOptionPrompt, loadedOptions);
            dialog.Launch();
        }

        private void ExitToDeviceRecoveryScreen()
        {
            Write(Log.Type.Error, "Closing application");
            // Flushing before the shutdown request is published gets the closing message written
            // out before the process goes down.
            Flush();
            mDeviceInfo.EventManager.GetEvent<Events.ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.Shutdown_PerformPowerOff, "Corrupt Db Recovery", false, null));
        }

        private void RestoreDbFromServiceBackup()
        {
            // no point in logging here, log sqlite database is being replaced.
            Write("User input");

            // Order matters: the file is renamed and the flag is persisted before the reinitialize
            // request is published, so the relaunch sees both changes.
            RenameCorruptDbFile();
            MarkDeviceRecoveryAsActive();

            // relaunch device
            mDeviceInfo.EventManager.GetEvent<Events.WindowReinitializeRequestEvent>().Publish(new Events.ReinitCustomInfo());
        }

        private void RenameCorruptDbFile()
        {
            FileTypesLocator device = new FileTypesLocator(new WcfFileTransferRequest() { Type = ToolControlSystem.Enums.FileTypes.Database, FileName = "Device" });
            if (File.Exists(device.FullPath))
            {
                // A UTC timestamp to the second is appended directly to the file name, followed by
                // a .BAK suffix. Two renames within the same second therefore produce the same
                // name.
                string backupFileName = device.FileName + string.Format("{0:yyyyMMdd_HHmmss}.BAK", DateTime.UtcNow);

                Write(Log.Type.Event, "Renaming corrupted db file: " + backupFileName);

                string targetRenameFilePath = Path.Combine(device.Directory, backupFileName);

                // When the target name already exists, the corrupt file is deleted rather than
                // moved. In both branches nothing is left at the original path.
                if (File.Exists(targetRenameFilePath)) //  ignore it if we are writing to the same destination file path
                {
                    Write(Log.Type.Event, "Target rename file already exists, skipping backup: " + targetRenameFilePath);

                    /*
                     *  IN this case, we've already backed up this date
                     *  so just delete the existing one
                     */
                    File.Delete(device.FullPath);
                }
                else
                {
                    Write("Renaming corrupted db file to " + targetRenameFilePath);                    
                    File.Move(device.FullPath, targetRenameFilePath);
                }
            }
            else
            {
                Write("No db file exists to backup, skipping...");
            }
        }

        private void MarkDeviceRecoveryAsActive()
        {
            // A null result means the file could not be read. A fresh default object is used so
            // the flag can still be written.
            DeviceRecoveryInfo deviceRecoveryInfo = DeviceRecoveryInfo.GetFromFile();
            if (deviceRecoveryInfo == null)
            {
                // something bad happened, cannot read/write from this folder
                Write(Log.Type.Event, "Expected device recovery info file to exist, making default");
                deviceRecoveryInfo = new DeviceRecoveryInfo();
            }

            // toggle device recovery as active
            deviceRecoveryInfo.DeviceRecoveryIsActive = true;
            deviceRecoveryInfo.WriteToFile();
        }
    }
}
