/*
 * Drives a device bootloader through erase, line-by-line flash programming and a final status
 * query, as a state machine moved along by hardware responses. ProgramAttemptStart uses up one
 * attempt and sends the erase command. OnHardwareResponse credits the retry monitor when a reply
 * matches the last command sent, then hands every reply to ProcessBootloaderResponse, which
 * advances the state. Each FlashProgramResponse while Programming sends the next S-record line
 * from SFileParser. After the last line a four-zero-byte FlashProgram command goes out, and its
 * reply leads to a boot status query. The parser's enumerator is shared state: it is created
 * lazily and disposed on each erase response and in Finished.
 */
using System.IO;
using Common;
using System.Collections.Generic;
using System.Linq;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

#pragma warning disable 1591          // needed in fielded SW to ignore missing XML comments temporarily
namespace GuiShared.Device.Hardware.Boot
{
  /// <summary>
  /// Represents a bootloader.
  /// </summary>
    public abstract class BootLoaderFlashProgram : Bootloader
    {
        /// <summary>
        /// Sole payload byte of the erase command, sent unchanged with every erase request.
        /// </summary>
        private const byte BOOT_ERASE_CONFIRM_BYTE = 0xA5;       
        /// <summary>
        /// Threshold in percentage points: a new progress message goes out only once progress is at
        /// least this far above the last reported value.
        /// </summary>
        private const int STATUS_UPDATE_PERCENT_CHANGE = 10;           // send status message when this many updates occur

        /// <summary>
        /// Lazily opened enumerator over parsed S-record lines; null means no file is open, and the
        /// next SendNextProgramLine reopens it and restarts from the first line.
        /// </summary>
        private IEnumerator<byte[]> mProgramIterator;
        private readonly string mSRecordFileName;
        private int mLinesProgrammed;
        /// <summary>
        /// Raw text line count of the file, including short lines and record types the parser
        /// skips, so it is the progress denominator rather than the number of lines actually sent.
        /// </summary>
        private int mProgrammingFileLineCount;
        private int mLastReportedProgrammingPercentage;
        private readonly int mEraseTimeoutMillisecs;

  /// <summary>
  /// Initializes a new instance of the <see cref="BootLoaderFlashProgram"/> class.
  /// </summary>
  /// <param name="identity">The identity.</param>
  /// <param name="hwInterface">The hw interface.</param>
  /// <param name="version">The version.</param>
  /// <param name="checksum">The checksum.</param>
  /// <param name="sRecordFileName">Name of the s record file.</param>
  /// <param name="standardTimeoutMillisecs">The standard timeout millisecs.</param>
  /// <param name="eraseTimeoutMillisecs">The erase timeout millisecs.</param>
  /// <param name="commandRetryAttempts">The command retry attempts.</param>
  public BootLoaderFlashProgram(string identity, IHardwareInterface hwInterface, ushort version, ushort checksum, string sRecordFileName, int standardTimeoutMillisecs, int eraseTimeoutMillisecs, int commandRetryAttempts)
            : base(identity, hwInterface, version, checksum, standardTimeoutMillisecs, commandRetryAttempts)
        {
            mSRecordFileName = sRecordFileName;
            mEraseTimeoutMillisecs = eraseTimeoutMillisecs;
        }

  /// <summary>
  /// Logs the state of the current.
  /// </summary>
  /// <returns></returns>
  protected override string LogCurrentState()
        {
            return $"Current State = {mCurrentState} programming line {mLinesProgrammed} / {mProgrammingFileLineCount} remaining attempts {mRemainingProgramAttempts}";
        }

  /// <summary>
  /// Finisheds the specified results.
  /// </summary>
  /// <param name="results">The results.</param>
  /// <param name="location">The location.</param>
  /// <param name="details">The details.</param>
  protected override void  Finished(ConditionCodes results, ConditionLocations? location = null, string details = null)
        {
            // Disposing the enumerator runs the parser's using blocks, closing the file handle
            // whether programming completed or failed.
            if (mProgramIterator != null)
            {
                mProgramIterator.Dispose();
                mProgramIterator = null;
            }
            base.Finished(results, location, details);
        }

        private void  UpdateProgrammingStatus()
        {
            // A zero line count (empty file) skips progress messages entirely.
            if (mProgrammingFileLineCount != 0)
            {
                // The first line always reports 0% and resets the baseline, so a later programming
                // attempt starts its progress from zero again.
                if (mLinesProgrammed == 0)
                {
                    mLastReportedProgrammingPercentage = 0;
                    SendStatusMessage($"{GUIStrings.Programming}: {mLastReportedProgrammingPercentage}%");
                }
                else
                {
                    var currentProgrammingPercentage = (double)mLinesProgrammed / mProgrammingFileLineCount * 100;
                    if (currentProgrammingPercentage >= (mLastReportedProgrammingPercentage + STATUS_UPDATE_PERCENT_CHANGE))
                    {
                        // Truncated to int, so the next threshold builds on the whole percentage
                        // that was reported.
                        mLastReportedProgrammingPercentage = (int)currentProgrammingPercentage;
                        SendStatusMessage($"{GUIStrings.Programming}: {mLastReportedProgrammingPercentage}%");
                    }
                }
            }
        }

        private void  SendNextProgramLine()
        {
            try
            {
                // First call after an erase response: the file is read once to count lines for
                // progress, then opened again by the parser.
                if (mProgramIterator == null)
                {
                    mProgrammingFileLineCount = File.ReadLines(mSRecordFileName).Count();
                    mLinesProgrammed = 0;
                    mProgramIterator = SFileParser.ReadDataFromSFile(mSRecordFileName).GetEnumerator();
                }

                // MoveNext parses one line, so a missing file or a bad line surfaces here and
                // lands in the catch blocks below.
                if (mProgramIterator.MoveNext())
                {
                    // Progress is updated before the increment, so it reflects the lines sent
                    // before this one.
                    UpdateProgrammingStatus();
                    SendProgramLineCommand(mProgramIterator.Current);
                    ++mLinesProgrammed;
                }
                else
                {
                    // Enumeration ended; ProgrammingFinalize makes the next FlashProgramResponse
                    // count as the reply to the completion command rather than a request for
                    // another line.
                    Log.Write($"{mIdentifier}: Programming: complete");
                    mCurrentState = BootLoaderStates.ProgrammingFinalize;
                    SendBootProgramCompleteCommand();
                }
            }
            catch (FileNotFoundException ex)
            {
                // A missing file maps to CommandFailed, a parse or checksum error to InvalidData
                // and anything else to SystemException; each ends the run through Finished, which
                // also closes the enumerator.
                Log.Write($"{mIdentifier}: {ex.Message}");
                Finished(ConditionCodes.CommandFailed, ConditionLocations.SendNextProgramLineFileException);
            }
            catch (System.FormatException ex)
            {
                Log.Write($"{mIdentifier}: {ex}");
                Finished(ConditionCodes.InvalidData, ConditionLocations.SendNextProgramLineFileException);
            }
            catch (System.Exception ex)
            {
                Log.Write($"{mIdentifier}: {ex}");
                Finished(ConditionCodes.SystemException, ConditionLocations.SendNextProgramLineFileException);
            }
        }

        // This is different for each product due to protocol bootloader inconsistancies, so override it in each product's bootloader.
        /// <summary>
        /// Processes the bootloader response.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="payload">The payload.</param>
        protected void  ProcessBootloaderResponse(HardwareCommands command, byte[] payload)
        {
            try
            {
                switch (command)
                {
                    case HardwareCommands.FlashEraseResponse:
                        // Erase responses arriving in any other state are ignored.
                        if (mCurrentState == BootLoaderStates.Erasing)
                        {
                            Log.Write($"{mIdentifier}: Received flash erase response");
                            mCurrentState = BootLoaderStates.Programming;
                            // Drops any enumerator left from an earlier attempt so programming
                            // restarts from the first line of the file.
                            if (mProgramIterator != null)
                            {
                                mProgramIterator.Dispose();
                                mProgramIterator = null;
                            }
                            SendNextProgramLine();
                        }
                        break;

                    case HardwareCommands.FlashProgramResponse:
                        if (mCurrentState == BootLoaderStates.Programming)
                        {
                            SendNextProgramLine();
                        }
                        else if (mCurrentState == BootLoaderStates.ProgrammingFinalize)
                        {
                            Log.Write($"{mIdentifier}: Received final flash programming response");
                            // The final reply always reports 100%, whatever the line-count based
                            // progress last reached.
                            SendStatusMessage(GUIStrings.Programming + $" {100}%");
                            // A boot status query follows programming; its ReportBootStatus reply
                            // is routed to ProcessBootStatus below.
                            mCurrentState = BootLoaderStates.InitialBootStatusQuery;
                            SendBootStatusCommand();
                        }
                        break;

                    case HardwareCommands.ReportBootStatus:
                        ProcessBootStatus(new BootStatusResponse(payload));
                        break;

                    case HardwareCommands.ResponseCmd:
                        // Byte 1 holds the response code, so payloads shorter than two bytes are
                        // not logged.
                        if (payload != null && payload.Length > 1)
                        {
                            var status = (HardwareResponseCodes)payload[1];
                            Log.Write(Log.Type.Error, $"Hardware response code: {status}");
                        }
                        break;
                    default:
                        if (mCurrentState != BootLoaderStates.Idle) //  before bootloader starts, there maybe other more urgent responses, just ignore
                        {
                            Log.Write(Log.Type.Error, $"Unexpected response during bootloader: {command}");
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Log.Write($"{mIdentifier}: {ex}");
                Finished(ConditionCodes.InvalidData); // data may fail the C checksum...
            }
        }

        /// <summary>
        /// Programs the attempt start.
        /// </summary>
        /// <param name="reportedBootStatus">The reported boot status.</param>
        protected override void  ProgramAttemptStart(BootStatusResponse reportedBootStatus)
        {
            // Post-decrement: with a count of 1 the attempt proceeds and the count drops to 0, so
            // the next call fails; a starting value of N allows N attempts.
            if (mRemainingProgramAttempts-- > 0)
            {
                // If the file is missing, the run finishes here and no erase command is sent.
                if (File.Exists(mSRecordFileName))
                {
                    mCurrentState = BootLoaderStates.Erasing;
                    SendStatusMessage(GUIStrings.Erasing);
                    // Erase uses its own timeout rather than the standard one.
                    SendBootEraseCommand();
                }
                else
                {
                    Log.Write(Log.Type.Error, $"{mIdentifier}: Missing programming file {mSRecordFileName}");
                    Finished(ConditionCodes.CommandFailed);
                }
            }
            else
            {
                Log.Write(Log.Type.Error, "Exhausted programming attempts, failing");
                Finished(ConditionCodes.BootLoaderProgrammingFailed);
            }
        }

        /// <summary>
        /// Called when [hardware response].
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="payload">The payload.</param>
        protected override void OnHardwareResponse(HardwareCommands command, byte[] payload)
        {
            // The retry monitor is credited only when the reply pairs with the command last sent;
            // every reply, matching or not, is still passed on for state handling.
            switch (mPreviousCommand)
            {
                case HardwareCommands.GetBootStatus:
                    if (command == HardwareCommands.ReportBootStatus)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;

                case HardwareCommands.FlashProgram:
                    if (command == HardwareCommands.FlashProgramResponse)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;

                case HardwareCommands.FlashErase:
                    if (command == HardwareCommands.FlashEraseResponse)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;
            }
            ProcessBootloaderResponse(command, payload);
        }

        private void  SendBootEraseCommand()
        {
            SendCommandToDevice(HardwareCommands.FlashErase, new[] { BOOT_ERASE_CONFIRM_BYTE }, mEraseTimeoutMillisecs);
        }

        private void  SendBootProgramCompleteCommand()
        {
            // Four zero bytes as the FlashProgram payload signal the end of programming; the
            // device's FlashProgramResponse is then handled in ProgrammingFinalize.
            SendCommandToDevice(HardwareCommands.FlashProgram, new byte[4], mStandardTimeoutMillisecs);
        }

        private void  SendProgramLineCommand(byte[] programLine)
        {
            // Payload is one parser record: four address bytes, least significant first, followed
            // by the data bytes.
            SendCommandToDevice(HardwareCommands.FlashProgram, programLine, mStandardTimeoutMillisecs);
        }

    } // class

} // namespace
#pragma warning restore 1591
