/*
 * Adds flash programming from an S-record file to the bootloader state machine. When a boot status
 * report is invalid, it erases flash, then sends parsed records one per command, each only after
 * the previous response. It then sends a completion command and queries boot status again. Each
 * incoming message is first matched against the last command to clear the retry monitor, then
 * dispatched by command and current state. The file is read lazily through an enumerator kept
 * across responses, and Finished disposes it so the file closes on every ending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Boot
{
    public abstract class BootLoaderFlashProgram : Bootloader, IDisposable
    {
        /// <summary>
        /// Payload byte for BOOT_ERASE_FLASH.
        /// </summary>
        const byte BOOT_ERASE_CONFIRM_BYTE = 0xA5;
        /// <summary>
        /// Minimum rise in percent between two progress messages.
        /// </summary>
        const int STATUS_UPDATE_PERCENT_CHANGE = 10;


        /// <summary>
        /// Enumerator over SFileParser records, created on the first SendNextProgramLine of each
        /// pass; once iteration starts it holds the file open until it is disposed or exhausted.
        /// </summary>
        private IEnumerator<Byte[]> mProgramIterator;

        readonly string mSRecordFileName;
        int mLinesProgrammed;
        /// <summary>
        /// Counts every text line of the file, including records the parser skips, so the computed
        /// percentage can stay below 100 until the final response reports it.
        /// </summary>
        int mProgrammingFileLineCount;
        int mLastReportedProgrammingPercentage; // updates when changes by N%

        /// <summary>
        /// Timeout for the erase command, which the retry monitor uses in place of the standard
        /// timeout.
        /// </summary>
        readonly int mEraseTimeoutMillisecs;

        public BootLoaderFlashProgram(string identity, IHardwareInterface hwInterface, UInt16 version, UInt16 checksum, String sRecordFileName, int standardTimeoutMillisecs, int eraseTimeoutMillisecs, int commandRetryAttempts) :
            base(identity, hwInterface, version, checksum, standardTimeoutMillisecs, commandRetryAttempts)
        {
            mSRecordFileName = sRecordFileName;
            mEraseTimeoutMillisecs = eraseTimeoutMillisecs;
        }


        protected override string LogCurrentState()
        {
            return $"Current State = {mCurrentState} programming line {mLinesProgrammed} / {mProgrammingFileLineCount} remaining attempts {mRemainingProgramAttempts}";
        }

        /// <summary>
        /// Disposing the enumerator first closes the S-record file on every ending, including
        /// cancel and retry failure, before the base resets the state and reports.
        /// </summary>
        protected override void Finished(ConditionCodes results, ConditionLocations? location = null, string details = null)
        {
            if (mProgramIterator != null)
            {
                mProgramIterator.Dispose();
                mProgramIterator = null;
            }

            base.Finished(results, location, details);
        }


        /// <summary>
        /// Called before each line is sent, so mLinesProgrammed counts lines already sent. Example
        /// with 200 file lines: with 0 sent it shows 0%; with 20 sent the ratio is 10.0, which
        /// reaches 0 + 10, so it shows 10%; with 25 sent the ratio is 12.5, below 20, so nothing is
        /// shown. A zero line count skips reporting and so never divides by zero.
        /// </summary>
        void UpdateProgrammingStatus()
        {
            if (mProgrammingFileLineCount != 0)
            {
                if (mLinesProgrammed == 0)
                {
                    mLastReportedProgrammingPercentage = 0;
                    SendStatusMessage($"{GUIStrings.Programming}: {mLastReportedProgrammingPercentage}%");
                }
                else
                {
                    double ratioCompleted = (double)mLinesProgrammed / mProgrammingFileLineCount * 100.0;
                    if (ratioCompleted >= (mLastReportedProgrammingPercentage + STATUS_UPDATE_PERCENT_CHANGE))
                    {
                        // Truncated, so the next threshold is measured from the whole percent
                        // shown.
                        mLastReportedProgrammingPercentage = (int)ratioCompleted;
                        SendStatusMessage($"{GUIStrings.Programming}: {mLastReportedProgrammingPercentage}%");
                    }

                }
            }
        }





        /// <summary>
        /// Advances one record per call. When the records run out, the state moves to
        /// ProgrammingFinalize and the completion command is sent. A missing file and a parser
        /// FormatException (bad first character or checksum) end the run with their own codes.
        /// </summary>
        void SendNextProgramLine()
        {
            try
            {
                if (mProgramIterator == null)
                {
                    // Counts lines with a separate full read before parsing begins; this count
                    // only feeds the progress percentage.
                    mProgrammingFileLineCount = File.ReadLines(mSRecordFileName).Count();
                    mLinesProgrammed = 0;
                    mProgramIterator = SFileParser.ReadDataFromSFile(mSRecordFileName).GetEnumerator();
                }

                if (mProgramIterator.MoveNext())
                {
                    UpdateProgrammingStatus();

                    SendProgramLineCommand(mProgramIterator.Current);
                    mLinesProgrammed++;
                }
                else
                {
                    Log.Write($"{mIdentifier}: Programming: complete");
                    mCurrentState = BootLoaderStates.ProgrammingFinalize;
                    SendBootProgramCompleteCommand();
                }
            }
            catch (FileNotFoundException ex)
            {
                Log.Write($"{mIdentifier}: {ex.Message}");
                Finished(ConditionCodes.BoardFlashMissingFile, ConditionLocations.None);
            }
            catch (FormatException ex)
            {
                Log.Write($"{mIdentifier}: {ex}");
                Finished(ConditionCodes.BoardFlashFileFormatError, ConditionLocations.None);
            }
            catch (Exception ex)
            {
                Log.Write($"{mIdentifier}: {ex}");
                OnBootProcessFinished(ConditionCodes.BoardFlashGeneralError, ConditionLocations.None, null);
            }

        }

        /// <summary>
        /// Erase and line responses advance the machine only in the state that expects them and are
        /// ignored otherwise. Any exception here, for example while building BootStatusResponse
        /// from the payload, ends the run with BoardFlashGeneralError.
        /// </summary>
        protected void ProcessBootloaderResponse(HardwareCommands command, byte[] payload)
        {
            try
            {
                switch (command)
                {
                    case HardwareCommands.BOOT_ERASE_FLASH_RESPONSE:
                        if (mCurrentState == BootLoaderStates.Erasing)
                        {
                            Log.Write($"{mIdentifier}: Received flash erase response");
                            mCurrentState = BootLoaderStates.Programming;

                            if (mProgramIterator != null)  // some kind of error, cleanup and start over
                            {
                                mProgramIterator.Dispose();
                                mProgramIterator = null;
                            }

                            // Sends the first record, which also counts the file's lines and
                            // creates a fresh enumerator.
                            SendNextProgramLine();
                        }
                        break;

                    case HardwareCommands.BOOT_PROGRAM_LINE_RESPONSE:
                        if (mCurrentState == BootLoaderStates.Programming)
                        {
                            SendNextProgramLine();
                        }
                        else if (mCurrentState == BootLoaderStates.ProgrammingFinalize)
                        {
                            // The completion command's reply also arrives as
                            // BOOT_PROGRAM_LINE_RESPONSE, and only the ProgrammingFinalize state
                            // tells it apart. The run then returns to InitialBootStatusQuery, so
                            // the new image is checked as on a fresh start and may trigger another
                            // attempt.
                            Log.Write($"{mIdentifier}: Received final flash programming response");
                            SendStatusMessage($"{GUIStrings.Programming} 100%");

                            mCurrentState = BootLoaderStates.InitialBootStatusQuery;
                            SendBootStatusCommand();
                        }
                        break;

                    case HardwareCommands.BOOT_STATUS_REPORT:
                        ProcessBootStatus(new BootStatusResponse(payload));
                        break;

                    case HardwareCommands.GENERAL_MESSAGE:
                        if ((payload != null) && (payload.Length > 1))
                        {
                            // The byte at index 1 is read as the response code; payloads shorter
                            // than two bytes are not logged.
                            HardwareResponseCodes responseCode = (HardwareResponseCodes)payload[1];
                            Log.Write(Log.Type.FAILURE_ANALYSIS, $"Hardware response code: {responseCode}");
                        }
                        break;

                    default:
                        // Commands without a case are logged only while a run is active.
                        if (mCurrentState != BootLoaderStates.Idle)
                        {
                            Log.Write(Log.Type.FAILURE_ANALYSIS, $"Unexpected response during bootloader: {command}");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Write($"{mIdentifier}: {ex}");
                Finished(ConditionCodes.BoardFlashGeneralError);
            }
        }


        /// <summary>
        /// The post-decrement compares the old value. With a starting count of 2, the first two
        /// calls proceed and the third fails with PcbFlashFailed. The file is checked before
        /// erasing, so a missing file ends the run without erasing flash on this attempt.
        /// </summary>
        protected override void ProgramAttemptStart(BootStatusResponse reportedBootStatus)
        {
            if (mRemainingProgramAttempts-- > 0)
            {
                if (File.Exists(mSRecordFileName))
                {
                    mCurrentState = BootLoaderStates.Erasing;
                    SendStatusMessage(ToolControlSystem.LocalizedText.GUIStrings.Erasing);
                    SendBootEraseCommand();
                }
                else // File.Exists(mProgramFileName)
                {
                    Log.Write(Log.Type.FAILURE_ANALYSIS, $"{mIdentifier}: Missing programming file {mSRecordFileName}");
                    Finished(ConditionCodes.BoardFlashMissingFile);
                }

            }
            else
            {
                Log.Write(Log.Type.FAILURE_ANALYSIS, "Exhausted programming attempts, failing");
                Finished(ConditionCodes.PcbFlashFailed);
            }
        }


        #region Overrides for the parent Bootloader class

        protected override void OnHardwareResponse(HardwareCommands command, byte[] payload)
        {
            // Hardware keeps sending retries and such since the device must be fast.  
            //   The flash write and erase are also pretty slow, so we ignore retries and just wait up to
            //   full system timeout for app to respond.
            switch (mPreviousCommand)
            {
                // Only the reply expected for the last command clears the retry monitor; every
                // message, matched or not, is still passed on to ProcessBootloaderResponse.
                case HardwareCommands.BOOT_GET_STATUS:
                    if (command == HardwareCommands.BOOT_STATUS_REPORT)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;

                case HardwareCommands.BOOT_PROGRAM_LINE:
                    if (command == HardwareCommands.BOOT_PROGRAM_LINE_RESPONSE)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;

                case HardwareCommands.BOOT_ERASE_FLASH:
                    if (command == HardwareCommands.BOOT_ERASE_FLASH_RESPONSE)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;

            }

            ProcessBootloaderResponse(command, payload);
        }



        /// <summary>
        /// Waits on the erase timeout rather than the standard one.
        /// </summary>
        void SendBootEraseCommand()
        {
            SendCommandToDevice(HardwareCommands.BOOT_ERASE_FLASH, new Byte[] { BOOT_ERASE_CONFIRM_BYTE }, mEraseTimeoutMillisecs);
        }

        /// <summary>
        /// Same command code as a program line, with a four-byte all-zero payload; its reply is
        /// told apart by the ProgrammingFinalize state set just before this call.
        /// </summary>
        void SendBootProgramCompleteCommand()
        {
            SendCommandToDevice(HardwareCommands.BOOT_PROGRAM_LINE, new Byte[] { 0x00, 0x00, 0x00, 0x00 }, mStandardTimeoutMillisecs);
        }

        /// <summary>
        /// Sends the parser's record as is: four address bytes followed by the data bytes.
        /// </summary>
        void SendProgramLineCommand(Byte[] programLine)
        {
            SendCommandToDevice(HardwareCommands.BOOT_PROGRAM_LINE, programLine, mStandardTimeoutMillisecs);
        }


        #endregion

    }
}
