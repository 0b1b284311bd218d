/*
 * Drives a device's boot sequence as a state machine held in mCurrentState. Start moves it from
 * Idle to InitialBootStatusQuery and requests the boot status. ProcessBootStatus then handles
 * status replies for the two query states: it may move to FinalBootStatusQuery and ask the
 * subclass to change boot mode, it may start programming, or it may change boot mode directly; the
 * final query ends with Success or ResultOutOfRange. Every ending, including cancel and retry
 * failure, passes through Finished, which sets Idle and hands the result to the subclass's
 * OnBootProcessFinished.
 */
using System;
using ToolControlHardware.Communication.Commands;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.Boot
{
    public abstract class Bootloader : IHardwareInitializer, IDisposable
    {
        /// <summary>
        /// Callback handed to Start; it is replaced only when Start is accepted from Idle.
        /// </summary>
        protected Action<ConditionInfo> mResultsCallback;

        /// <summary>
        /// Sole payload byte of BootLoaderExecute, sent here and by RebootCommand.
        /// </summary>
        public const byte BOOT_EXECUTE_CONFIRM_BYTE = 0xa3;

        #region ------------ PRIVATE AND INTERNAL MEMBERS) -------------------

        protected string mIdentifier;
        protected ushort mExpectedVersion;
        /// <summary>
        /// Must equal both the stored and the calculated checksum for an image to count as valid.
        /// </summary>
        protected ushort mExpectedChecksum;
        /// <summary>
        /// Starts Idle; Start accepts only Idle, and Finished always sets it back.
        /// </summary>
        protected BootLoaderStates mCurrentState;
        /// <summary>
        /// Set to ALLOWED_PROGRAMMING_ATTEMPTS (2) by the constructor and reported by
        /// LogCurrentState.
        /// </summary>
        protected int mRemainingProgramAttempts;
        private const int ALLOWED_PROGRAMMING_ATTEMPTS = 2;
        /// <summary>
        /// Retry timeout for the boot status query.
        /// </summary>
        protected readonly int mStandardTimeoutMillisecs;

        /// <summary>
        /// Recorded before every send, whether or not the retry monitor is used.
        /// </summary>
        protected HardwareCommands mPreviousCommand;

        protected IHardwareInterface mHardwareInterface;
        protected enum BootLoaderStates
        {
            Idle = 0,
            InitialBootStatusQuery,
            Erasing,
            Programming,
            ProgrammingFinalize,
            FinalBootStatusQuery,
            ManualCommands
        }

        protected CommunicationRetryer mRetryMonitor;

        #endregion

        public event Action<string> StatusUpdated;

        #region -------------------- CONSTRUCTORS ------------------------------

        /// <summary>
        /// Subscribes to the interface's events here, and Dispose removes both handlers, so
        /// hwInterface must not be null.
        /// </summary>
        protected Bootloader(string identity, IHardwareInterface hwInterface, ushort version, ushort checksum, int standardTimeoutMillisecs, int commandRetryAttempts)
        {
            mIdentifier = identity;
            mHardwareInterface = hwInterface;
            mHardwareInterface.MessageReceived += OnHardwareResponse;
            mHardwareInterface.ConnectionChangedEvent += OnHardwareInterfaceConnectionChanged;
            mRetryMonitor = new CommunicationRetryer(commandRetryAttempts, true, identity);
            mExpectedVersion = version;
            mExpectedChecksum = checksum;
            mCurrentState = BootLoaderStates.Idle;
            mRemainingProgramAttempts = ALLOWED_PROGRAMMING_ATTEMPTS;
            mStandardTimeoutMillisecs = standardTimeoutMillisecs;
        }

        #endregion

        #region -------------------- DESTRUCTORS -------------------------------

        /// <summary>
        /// Each reference is nulled after release, so a second call skips both blocks.
        /// </summary>
        public virtual void Dispose()
        {
            if( mHardwareInterface != null )
            {
                mHardwareInterface.MessageReceived -= OnHardwareResponse;
                mHardwareInterface.ConnectionChangedEvent -= OnHardwareInterfaceConnectionChanged;
                mHardwareInterface = null;
            }

            if( mRetryMonitor != null )
            {
                mRetryMonitor.Dispose();
                mRetryMonitor = null;
            }
        }

        #endregion

        /// <summary>
        /// Starting twice without reaching Finished throws; after any result, Finished has restored
        /// Idle, so Start may be called again.
        /// </summary>
        public virtual void Start( Action<ConditionInfo> callback)
        {
            if( mCurrentState == BootLoaderStates.Idle )
            {
                mResultsCallback = callback;
                mCurrentState = BootLoaderStates.InitialBootStatusQuery;
                SendBootStatusCommand();
            }
            else
            {
                throw new InvalidOperationException("Attempt to BootDevice when a boot operation is already active");
            }
        }

        /// <summary>
        /// Works in any state; Finished logs the cancellation because it is not Success.
        /// </summary>
        public void CancelBootProcess()
        {
            Finished( ConditionCodes.ProcessCancelled );
        }

        protected virtual string LogCurrentState()
        {
            return $"Current State = {mCurrentState} remaining attempts {mRemainingProgramAttempts}";
        }

        protected void SendStatusMessage(string message)
        {
            StatusUpdated?.Invoke(message);
        }



        #region -------------------- General Support -------------------

        /// <summary>
        /// A timeout of zero or less sends once with no retry monitor, as SendBootExecuteCommand
        /// does with 0. A positive timeout, such as the standard one used for the status query,
        /// goes through the retryer, which calls OnRetryMonitorFailed if it gives up.
        /// </summary>
        protected void SendCommandToDevice( HardwareCommands command, byte[] payload, int timeoutMillisecs)
        {
            mPreviousCommand = command;

            if (timeoutMillisecs <= 0)
            {
                mHardwareInterface.CommandSend(command, payload);
            }
            else
            {
                mRetryMonitor.SendCommandWithRetry(() => mHardwareInterface.CommandSend(command, payload),
                    OnRetryMonitorFailed, timeoutMillisecs, command.ToString());
            }
        }

        private void OnRetryMonitorFailed()
        {
            Finished( ConditionCodes.CommunicationError);
        }

        protected abstract void OnBootProcessFinished(ToolControlSystem.Enums.ConditionCodes result, ConditionLocations? location, string details);

        protected abstract void OnHardwareResponse(HardwareCommands command, byte[] payload);

        protected virtual void OnHardwareInterfaceConnectionChanged(object sender, bool isConnected)
        {
        }

        /// <summary>
        /// Only non-Success results are logged. The state is reset before OnBootProcessFinished
        /// runs, so that hook can call Start again without the Idle check throwing.
        /// </summary>
        protected virtual void Finished(ConditionCodes results, ConditionLocations? location = null, string details = null)
        {
            if( results != ConditionCodes.Success )
            {
                Log.Write($"{mIdentifier}: Result {results} {LogCurrentState()}");
            }

            mCurrentState = BootLoaderStates.Idle;
            OnBootProcessFinished(results, location, details);
        }

        /// <summary>
        /// All three values must match. For example, the right version with a stored checksum that
        /// differs from the expected one is invalid.
        /// </summary>
        protected virtual bool BootStatusIsValid(BootStatusResponse reportedBootStatus)
        {
            return reportedBootStatus.Version == mExpectedVersion
                   && reportedBootStatus.CalculatedChecksum == mExpectedChecksum
                   && reportedBootStatus.StoredChecksum == mExpectedChecksum;
        }

        /// <summary>
        /// Process the returned device status (boot mode, version, and stored and calculated checksums).
        /// 
        ///    Handle the "InitialBootStatusQuery" and "FinalBootStatusQuery" states ONLY, if successful will exit any other state.
        /// </summary>
        protected virtual void ProcessBootStatus(BootStatusResponse reportedBootStatus)
        {
            // States other than the two query states only produce this log line and change
            // nothing.
            Log.Write( $"{mIdentifier}: {mCurrentState} {reportedBootStatus.LogInfo()}");

            if (mCurrentState == BootLoaderStates.InitialBootStatusQuery)
            {
                // In boot mode, a valid image is started and then checked by the final query; an
                // invalid one starts programming. A device running its application is first put
                // back into boot mode.
                if (reportedBootStatus.BootModeStatus == BootStatusResponse.BootModeStatusValues.BootMode)
                {
                    if( BootStatusIsValid(reportedBootStatus))
                    {
                        // The state is changed before the mode change, so the next status reply is
                        // judged as the final query; the application-mode branch below leaves the
                        // state alone, so its next reply is checked as an initial query again.
                        mCurrentState = BootLoaderStates.FinalBootStatusQuery;
                        ChangeDeviceBootMode(reportedBootStatus);
                    }
                    else
                    {
                        ProgramAttemptStart(reportedBootStatus);
                    }
                }
                else
                {
                    ChangeDeviceBootMode(reportedBootStatus);
                }
            }
            else if (mCurrentState == BootLoaderStates.FinalBootStatusQuery)
            {
                // The final check requires the started application as well as a valid image;
                // anything else ends with ResultOutOfRange.
                if (BootStatusIsValid(reportedBootStatus) && reportedBootStatus.BootModeStatus == BootStatusResponse.BootModeStatusValues.ApplicationMode)
                {
                    // Finished also sets Idle; the Success result reaches OnBootProcessFinished
                    // through it.
                    mCurrentState = BootLoaderStates.Idle;
                    Finished(ConditionCodes.Success);
                }
                else
                {
                    Log.Write(Log.Type.Error, $"{mIdentifier}: Invalid boot status");
                    Finished(ConditionCodes.ResultOutOfRange);
                }
            }
        }

        /// <summary>
        /// Subclass hook that switches the device between boot and application mode.
        /// </summary>
        protected abstract void ChangeDeviceBootMode(BootStatusResponse reportedBootStatus);

        /// <summary>
        /// Subclass hook that begins erasing and programming an image.
        /// </summary>
        protected abstract void ProgramAttemptStart(BootStatusResponse reportedBootStatus);

        #region Common Device Commands

        protected void SendBootExecuteCommand()
        {
            // Timeout 0 sends this once without retries.
            SendCommandToDevice(HardwareCommands.BootLoaderExecute, new byte[] { BOOT_EXECUTE_CONFIRM_BYTE }, 0);
        }

        protected void SendBootStatusCommand()
        {
            // Empty payload; retried with the standard timeout until a reply stops the monitor or
            // it fails.
            SendCommandToDevice(HardwareCommands.GetBootStatus, new byte[] { }, mStandardTimeoutMillisecs);
        }

        #endregion

        #endregion ------------ Supporting -------------------
    }
}
