/*
 * Base and concrete commands for a text protocol carried inside the DralaNixCmd hardware command.
 * Each subclass sets Payload in its constructor, and GetCommandPayload sends it as ASCII with a
 * CRLF ending. Every reply line is ASCII-decoded, trimmed and handed to ProcessResponseInternal; a
 * true return marks the command finished, and false means more lines are awaited. Subclasses check
 * for their own replies first and fall back to the base check for OK and error lines. The
 * subclasses here override Finished to call their own typed callbacks instead of ResultsCallback.
 */
using System;
using System.Text;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlGUI;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.CommandsDralaNix
{
    public abstract class AbstractDralaNixCommandProvider : IHardwareCommandProvider
    {
        public const int UNASSIGNED_LATCH_ADDRESS = 127;
        
        /// <summary>
        /// Stays Failure_Unknown until a recognised reply sets it.
        /// </summary>
        protected CommandResults mResult = CommandResults.Failure_Unknown;
        public string Payload { get; protected set; }
        
        /// <inheritdoc />
        public System.Action<CommandResults> ResultsCallback { get; set; }

        private readonly bool mLogSuccessResponse;
        private readonly bool mLogAllResponses = true;

        public bool LogCommandSend { get; }
        
        public HardwareResponseCodes Response { get; private set; }
        
        /// <inheritdoc />
        public string DeviceID { get; set; }

        /// <inheritdoc />
        public int TimeoutMillisecs { get; set; }

        protected AbstractDralaNixCommandProvider(System.Action<CommandResults> callback, bool logSuccessResponse = true, bool logAllResponses = true, bool logCommandSend = true, int timeoutMillisecs = 8000)
        {
            ResultsCallback = callback;
            mLogSuccessResponse = logSuccessResponse;
            mLogAllResponses = logAllResponses;
            LogCommandSend = logCommandSend;
            TimeoutMillisecs = timeoutMillisecs;
        }

        /// <inheritdoc />
        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.DralaNixCmd;
        }

        /// <inheritdoc />
        public virtual byte[] GetCommandPayload()
        {
             if (LogCommandSend) Log.Write($"Sending {Payload}");
            return Encoding.ASCII.GetBytes(Payload + "\r\n");
        }

        /// <inheritdoc />
        public virtual void Finished()
        {
            // The callback is handed to a background task helper, so it may run after Finished has
            // returned.
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => ResultsCallback?.Invoke(mResult));
        }

        /// <inheritdoc />
        public bool ProcessResponse(byte[] responsePayload)
        {
            // Trimming removes surrounding whitespace, including any line ending, before the text
            // is logged and parsed.
            if (mLogAllResponses) Log.Write(Encoding.ASCII.GetString(responsePayload).Trim());
            return ProcessResponseInternal(Encoding.ASCII.GetString(responsePayload).Trim());
        }

        protected virtual bool ProcessResponseInternal(string response)
        {
            // Replies beginning with OK succeed, and replies beginning with a lowercase e fail
            // with Failure_Software; both end the command.
            if (response.StartsWith("OK"))
            {
                mResult = CommandResults.Success;
                if (mLogSuccessResponse) Log.Write($"{Payload} {DeviceID}: {response}");
                return true;
            }

            if (response.StartsWith("e"))
            {
                mResult = CommandResults.Failure_Software;
                Log.Write(Log.Type.Error, $"{Payload} {DeviceID}: {response}");
                return true;
            }
            // Any other line leaves mResult unchanged and keeps the command waiting for another
            // line.
            return false;
        }

        public static void ValidateLatchAddress(int address, bool allAddresses)
        {
            // Accepts 1 through UNASSIGNED_LATCH_ADDRESS inclusive; passing allAddresses skips the
            // check entirely.
            if (!allAddresses && (address < 1 || address > UNASSIGNED_LATCH_ADDRESS))
            {
                throw new ArgumentOutOfRangeException(nameof(address), "[1-126]");
            }
        }
    }

    /// <summary>
    /// Both addresses are validated before the payload is built, so an out-of-range value throws
    /// from the constructor. Addresses 5 and 12 give the payload ADD CHG 5 12.
    /// </summary>
    public class ChangeLatchAddressCommand : AbstractDralaNixCommandProvider
    {
        public ChangeLatchAddressCommand(int previousAddress, int newAddress, System.Action<CommandResults> callback) : 
            base(callback)
        {
            ValidateLatchAddress(previousAddress, false);
            ValidateLatchAddress(newAddress, false);
            Payload = $"ADD CHG {previousAddress} {newAddress}"; 
        }
    }

    /// <summary>
    /// Reads button bar state in one of two modes chosen by the constructor: the bool form asks
    /// whether the button is pressed or released, and the int form asks for the last button
    /// pressed.
    /// </summary>
    public class GetButtonBarStatusCommand : AbstractDralaNixCommandProvider
    {
        private readonly System.Action<CommandResults, int> mIntCallback;
        private readonly System.Action<CommandResults, bool> mBoolCallback;
        /// <summary>
        /// Stays -1 until a PB reply is parsed.
        /// </summary>
        private int mLastButtonPressed = -1;
        private bool mButtonIsPressed;
        /// <summary>
        /// Both constructors pass a null ResultsCallback to the base, so only the typed callback
        /// set here reports the result.
        /// </summary>
        public GetButtonBarStatusCommand(int address, System.Action<CommandResults, bool> callback) :
            base(null, logSuccessResponse: false)
        {
            ValidateLatchAddress(address, false);
            mBoolCallback = callback;
            Payload = $"RSS {address}";
        }
        
        public GetButtonBarStatusCommand(int address, System.Action<CommandResults, int> callback) :
            base(null, logSuccessResponse: false)
        {
            ValidateLatchAddress(address, false);
            mIntCallback = callback;
            Payload = $"RSS {address} Last";
        }

        public override void Finished()
        {
            // Only the callback set by the chosen constructor is non-null, so exactly one fires,
            // and it runs synchronously, unlike in the base Finished.
            mIntCallback?.Invoke(mResult, mLastButtonPressed);
            mBoolCallback?.Invoke(mResult, mButtonIsPressed);
        }

        protected override bool ProcessResponseInternal(string response)
        {
            // Pressed and Released are matched in either mode, and the text must match exactly
            // after trimming.
            if (response == "Pressed")
            {
                mResult = CommandResults.Success;
                mButtonIsPressed = true;
                return true;
            }

            if (response == "Released")
            {
                mResult = CommandResults.Success;
                mButtonIsPressed = false;
                return true;
            }

            // A reply such as PB 3 stores 3. A PB line with extra words or a non-numeric button is
            // logged and then passed to the base check, which does not end the command.
            if (response.StartsWith("PB "))
            {
                var s = response.Split(' ');
                if (s.Length == 2 && int.TryParse(s[1], out var buttonNum))
                {
                    mResult = CommandResults.Success;
                    mLastButtonPressed = buttonNum;
                    return true;
                }
                Log.Write(Log.Type.Error, $"Cannot parse button number from response: {response}");
            }
            return base.ProcessResponseInternal(response);
        }
    }

    
    /// <summary>
    /// Reads CAN bus power status. The bool form sends RBS and reports whether a fault was seen;
    /// the string form sends RBS ALL and reports the line that begins with a less-than sign.
    /// </summary>
    public class GetCanBusPowerStatusCommand : AbstractDralaNixCommandProvider
    {
        private readonly System.Action<CommandResults, string> mStringCallback;
        private readonly System.Action<CommandResults, bool> mBoolCallback;

        private bool mAnyHasFault;
        private string mStatusString;

        private readonly bool mQueryAllMode;

        public GetCanBusPowerStatusCommand(System.Action<CommandResults, bool> callback) :
            base(null, logSuccessResponse: false)
        {
            mBoolCallback = callback;
            Payload = "RBS";
        }
        
        public GetCanBusPowerStatusCommand(System.Action<CommandResults, string> callback) :
            base(null, logSuccessResponse: false)
        {
            mStringCallback = callback;
            mQueryAllMode = true;
            Payload = "RBS ALL";
        }

        public override void Finished()
        {
            mStringCallback?.Invoke(mResult, mStatusString);
            mBoolCallback?.Invoke(mResult, mAnyHasFault);
        }

        protected override bool ProcessResponseInternal(string response)
        {
            // In ALL mode, the OK and FL lines only update the fault flag and return false, so the
            // command continues until the status string arrives.
            if (response == "RBS OK")
            {
                mAnyHasFault = false;
                // In single mode, this reply is final and marks the command successful.
                if (!mQueryAllMode) mResult = CommandResults.Success;
                return !mQueryAllMode;
            }

            if (response == "RBS FL")
            {
                mAnyHasFault = true;
                if (!mQueryAllMode) mResult = CommandResults.Success;
                return !mQueryAllMode;
            }

            //check for json string 
            if (response.StartsWith("<"))
            {
                // This line ends the command in either mode without changing mResult.
                mStatusString = response;
                return true;
            }

            return base.ProcessResponseInternal(response);
        }
    }

    
    /// <summary>
    /// Reports door lock state. The single form sends RLS, or RLS with an address, and expects one
    /// OP or CL reply. The group form sends RLS ALL and collects RES lines until every expected
    /// address has answered.
    /// </summary>
    public class GetDoorLockEnergizedStatusCommand : AbstractDralaNixCommandProvider
    {
        private readonly System.Action<CommandResults, bool> mSingleCallback;
        private readonly System.Action<CommandResults, System.Collections.Generic.List<int>> mGroupCallback;
        private bool mSingleLockEnergized;

        /// <summary>
        /// Holds the addresses still awaited in group mode. It is empty in single mode, so any RES
        /// line with a number completes the command there.
        /// </summary>
        private readonly System.Collections.Generic.List<int> mAddressesNotResponded;
        private readonly System.Collections.Generic.List<int> mReportedEnergizedLockLatchNumbers = new();

        public GetDoorLockEnergizedStatusCommand(int address, bool allCombined, System.Action<CommandResults, bool> callback) :
            base(null, logSuccessResponse: false)
        {
            mSingleCallback = callback;
            mAddressesNotResponded = new System.Collections.Generic.List<int>();
            Payload = allCombined ? "RLS" : $"RLS {address}";
        }

        public GetDoorLockEnergizedStatusCommand(System.Collections.Generic.List<int> expectedAddressResponses,
            System.Action<CommandResults, System.Collections.Generic.List<int>> callback) : base(null,
            logSuccessResponse: false)
        {
            mGroupCallback = callback;
            // The list is copied, so removing answered addresses does not change the caller's
            // list.
            mAddressesNotResponded = System.Linq.Enumerable.ToList<int>(expectedAddressResponses);
            Payload = "RLS ALL";
        }

        public override void Finished()
        {
            //only one of these will be non-null
            mGroupCallback?.Invoke(mResult, mReportedEnergizedLockLatchNumbers);
            mSingleCallback?.Invoke(mResult, mSingleLockEnergized);
        }

        protected override bool ProcessResponseInternal(string response)
        {
            //check for json string 
            if (response.StartsWith("<"))
            {
                Log.Write(response);
                //do not mark this command as completed.
                return false;
            }

            // Bare OP and CL, or their RES-prefixed two-word forms, end the command at once in
            // either mode.
            if (response == "OP" || response == "RES OP")
            {
                mSingleLockEnergized = true;
                mResult = CommandResults.Success;
                return true;
            }

            if (response == "CL" || response == "RES CL")
            {
                mSingleLockEnergized = false;
                mResult = CommandResults.Success;
                return true;
            }

            // A three-word reply such as RES 7 OP removes latch 7 from the pending list and, for
            // OP, adds it to the reported list. Any third word other than OP counts as not
            // energized.
            var s = response.Split(' ');

            if (s.Length == 3)
            {
                if (s[0] == "RES" && int.TryParse(s[1], out var latchNumberFromResponse)) 
                {
                    mAddressesNotResponded.Remove(latchNumberFromResponse);

                    if (s[2] == "OP")
                    {
                        mReportedEnergizedLockLatchNumbers.Add(latchNumberFromResponse);
                    }
                    
                    // When the last expected address answers, the bool result becomes true if any
                    // latch was reported energized. For expected addresses {3, 7}, the command
                    // ends only after both the RES 3 and RES 7 lines have arrived.
                    if (mAddressesNotResponded.Count == 0)
                    {
                        mSingleLockEnergized = mReportedEnergizedLockLatchNumbers.Count > 0;
                        mResult = CommandResults.Success;
                        return true;
                    }
                } else
                    Log.Write(Log.Type.Error, $"Cannot parse latch number from response: {response}");
            }
            
            // Partial RES lines, unparsable lines and other text fall to the base check, which
            // keeps the command waiting unless the line starts with OK or e.
            return base.ProcessResponseInternal(response);
        }
    }
    
    /// <summary>
    /// Uses the same protocol as the door lock query, but for external switches. The payload is
    /// RES, RES with an address, or RES ALL, and single replies are LO or HI.
    /// </summary>
    public class GetExternalSwitchStatusCommand : AbstractDralaNixCommandProvider
    {
        private readonly System.Action<CommandResults, bool> mSingleCallback;
        private readonly System.Action<CommandResults, System.Collections.Generic.List<int>> mGroupCallback;
        private bool mSingleSwitchLow;

        private readonly System.Collections.Generic.List<int> mAddressesNotResponded;
        private readonly System.Collections.Generic.List<int> mReportedLowLatchNumbers = new System.Collections.Generic.List<int>();
 

        public GetExternalSwitchStatusCommand(int address, bool allCombined, System.Action<CommandResults, bool> callback) :
            base(null, logSuccessResponse: false)
        {
            mSingleCallback = callback;
            mAddressesNotResponded = new System.Collections.Generic.List<int>();
            Payload = allCombined ? "RES" : $"RES {address}";
        }

        public GetExternalSwitchStatusCommand(System.Collections.Generic.List<int> expectedAddressResponses,
            System.Action<CommandResults, System.Collections.Generic.List<int>> callback) : 
            base(null, logSuccessResponse: false)
        {
            mAddressesNotResponded = System.Linq.Enumerable.ToList<int>(expectedAddressResponses);
            mGroupCallback = callback;
            Payload = "RES ALL";
        }

        public override void Finished()
        {
            //only one of these will be non-null
            mGroupCallback?.Invoke(mResult, mReportedLowLatchNumbers);
            mSingleCallback?.Invoke(mResult, mSingleSwitchLow);
        }

        protected override bool ProcessResponseInternal(string response)
        {
            //check for json string 
            if (response.StartsWith("<"))
            {
                Log.Write(response);
                return false;
            }

            // LO marks the switch low and HI marks it high; both end the command immediately.
            if (response == "LO" || response == "RES LO")
            {
                mResult = CommandResults.Success;
                mSingleSwitchLow = true;
                return true;
            }

            if (response == "HI" || response == "RES HI")
            {
                mResult = CommandResults.Success;
                mSingleSwitchLow = false;
                return true;
            }
            
            var s = response.Split(' ');
            // In group mode, each RES n LO line adds latch n to the low list, while any other
            // state only clears n from the pending list.
            if (s.Length == 3)
            {
                if (s[0] == "RES" && int.TryParse(s[1], out var latchNumberFromResponse))
                {
                    mAddressesNotResponded.Remove(latchNumberFromResponse);

                    if (s[2] == "LO")
                    {
                        mReportedLowLatchNumbers.Add(latchNumberFromResponse);
                    }
                    
                    if (mAddressesNotResponded.Count == 0)
                    {
                        // The bool result is true when at least one latch reported LO.
                        mSingleSwitchLow = mReportedLowLatchNumbers.Count > 0;
                        mResult = CommandResults.Success;
                        return true;
                    }
                }
                else
                    Log.Write(Log.Type.Error, $"Cannot parse latch number from response: {response}");
            }
            // Unrecognised or incomplete lines go to the base check and normally keep the command
            // waiting.
            return base.ProcessResponseInternal(response);
        }
    }
    
}
