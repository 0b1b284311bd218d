/*
 * Simulates locker hardware in software: the door, the lock, a power relay, a battery system and
 * an RFID tag reader. Commands are acknowledged on background tasks after short sleeps. Every door
 * state change goes through TestDoorStatusInterface, which stores the last status, copies it into
 * UI-bound properties and raises DoorStatusUpdated. The tag reader returns whatever read set was
 * last injected. That set is rebuilt from ToolData, the tagged tools at the device location loaded
 * from the database, plus an optional diagnostic tag. Fault flags such as LockStuckLocked,
 * DoorSensorFailedOpen, ReaderInitError and SimulateReadFailureAtNextScan let the mock UI inject
 * failures into what callers see.
 */
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.DoorStatus;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.Mocks;
using GuiShared.ViewModels;
using AndonLights;
using Common;
using Database;
using ToolControlDevice;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.RfidReaders;
using ToolControlDevice.Hardware.RfidReaders.ThingMagicReader;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlHardware;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using ThingMagic.Gen2;

namespace ToolControlDevice.Hardware.Locker
{
    public class LockerHALMock : AbstractHALMock, ILockerHAL, IDoorStatusProvider, IHardwareCommandExecuter, ITagReader
    {
        #region Fields and Autoproperties

        public string Model { get; } = "Locker Emulator";

        /// <summary>
        /// Last status after fault adjustments in TestDoorStatusInterface; later simulated
        /// transitions read IsLocked and IsClosed from here rather than from the UI-bound
        /// properties.
        /// </summary>
        private DoorStatusData mLastDoorStatus;

        private bool mTagReaderInterfaceIsGood = true, mReaderInitError = false, mPowerStripIsActive = true;

        private bool mDoorSensorFailedOpen = false, mRelockAtDeenergized = false;

        private bool mLockStuckLocked = false, mSimulateReadFailureAtNextScan = false, mIncludeDiagnosticTag = true;

        /// <summary>
        /// Returned unchanged by every successful ReadTags call until InjectTagReadData replaces
        /// it.
        /// </summary>
        private RfidReadSet mNextReadData = new RfidReadSet(new List<string>(0));

        /// <summary>
        /// Only assigned in SetConfiguration, which both initializer getters reach through
        /// SetDefaultReaderConfig; MilliSecsToScan reads and writes it.
        /// </summary>
        private RfidConfigSettings mCurrentSettings;

        /// <summary>
        /// Door and lock fields mirror the physical state for the mock UI and feed the command
        /// CanExecute checks; UnlockedWithKey and NoLockAtDoorCloseError are only changed through
        /// their properties.
        /// </summary>
        private bool mDoorIsOpen = false, mLocked = false, mLockEnergized = false, mUnlockedWithKey = false, mNoLockAtDoorCloseError = false, mManuallyEditingTags = false;

        #endregion Fields and Autoproperties

        #region Constructors

        /// <summary>
        /// The initial status is stored directly, not passed through TestDoorStatusInterface, so
        /// DoorIsOpen, Locked and LockEnergized keep their false defaults until the first status
        /// pass.
        /// </summary>
        public LockerHALMock(IDeviceInfoBase deviceInfo, bool lockedAtInit = true, bool doorClosedAtInit = true) : base(deviceInfo, true,
            batterySystem: new BcbBatterySystemSimulatorVM(deviceInfo, BatteryControlConfig.UPS_Only, true))
        {
            mLastDoorStatus = new(false, lockedAtInit, doorClosedAtInit);

            AdvancedCommand oc = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.DeviceMainFormOpenDoorCommand);
            oc.CanExecuteDelegate = x => OpenDoorCommandCanExecute();
            oc.ExecuteDelegate = x => OpenDoorCommandExecute();
            OpenDoorCommand = oc;

            AdvancedCommand cc = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.DeviceMainFormCloseDoorCommand);
            cc.CanExecuteDelegate = x => CloseDoorCommandCanExecute();
            cc.ExecuteDelegate = x => CloseDoorCommandExecute();
            CloseDoorCommand = cc;

            AdvancedCommand tc = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.DeviceMainFormManualTagChangeCommand);
            tc.CanExecuteDelegate = x => ManualTagChangeCommandCanExecute();
            tc.ExecuteDelegate = x => ManualTagChangeCommandExecute();
            ManualTagChangeCommand = tc;

            AdvancedCommand rc = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.LockerManualRelockCommand);
            rc.CanExecuteDelegate = x => SpontaneousRelockCommandCanExecute();
            rc.ExecuteDelegate = x => SpontaneousRelockCommandExecute();
            SpontaneousRelockCommand = rc;

            // Order matters: InjectToolDataIntoHardware builds the read set from ToolData, which
            // this call fills.
            LoadToolDataForDisplay();
            InjectToolDataIntoHardware();
        }

        #endregion Constructors

        public event Action ConnectionLostEvent;

        #region Initialization

        /// <summary>
        /// Adds HardwareIssuePostInit to the base list of init results that can be chosen.
        /// </summary>
        protected override List<ConditionCodes> GetAvailableInitializeConditions()
        {
            List<ConditionCodes> returnVal = base.GetAvailableInitializeConditions();

            returnVal.Add(ConditionCodes.HardwareIssuePostInit);

            return returnVal;
        }

        /// <summary>
        /// Reader settings are set before the initializer is returned, so mCurrentSettings exists
        /// once init runs.
        /// </summary>
        public IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters)
        {
            SetDefaultReaderConfig(deviceParameters.RfidReadTimeMilliSecs);
            return GetInitializer();
        }

		/// <summary>
		/// The init result is ignored. One second later the stored status is published again. If
		/// init succeeded, this copies it into the UI properties and raises DoorStatusUpdated for
		/// the first time.
		/// </summary>
		protected override void InitializerUtilityCallback(ConditionInfo result)
		{
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                Thread.Sleep(1000);
                TestDoorStatusInterface(mLastDoorStatus);
            });
		}

        #endregion Initialization

        #region DoorStatusProvider

        public IDoorStatusProvider DoorStatusInterface
        {
            // Callers see no door status provider until init succeeds; the setter always throws.
            get => SuccessfulInit ? this : null;
            set => throw new NotSupportedException();

        }

        public event Action<DoorStatusData> DoorStatusUpdated;

        public int MilliSecsToScan
        {
            get => mCurrentSettings.DefaultScanTimeMsecs;
            set => mCurrentSettings.DefaultScanTimeMsecs = value;
        }

        /// <summary>
        /// Each command is answered on a background task. After about 10 ms it receives a two-byte
        /// zero response and Finished is called, so callers get their callbacks asynchronously.
        /// </summary>
        public void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider)
        {
            if (provider is UnlockDoorCommand)
            {
                // Unlock timeline: ack at about 10 ms; a status with UnlockingInProcess set at
                // about 110 ms; an unlocked status at about 310 ms if it was locked; then
                // FinishLockEnergize at about 6.3 s clears the energized flag.
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(10);
                    provider.ProcessResponse([0x00, 0x00]);
                    provider.Finished();
                    Thread.Sleep(100);
                    TestDoorStatusInterface(new DoorStatusData(true, mLastDoorStatus.IsLocked, mLastDoorStatus.IsClosed));
                    Thread.Sleep(200);
                    if (mLastDoorStatus.IsLocked)
                        TestDoorStatusInterface(new DoorStatusData(true, false, mLastDoorStatus.IsClosed));
                    Thread.Sleep(6000);
                    FinishLockEnergize();
                });
            }
            else if (provider is DoorStatusRequestCommand)
            {
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(10);
                    provider.ProcessResponse([0x00, 0x00]);
                    provider.Finished();
                    Thread.Sleep(100);
                    TestDoorStatusInterface(mLastDoorStatus);
                });
            }
            else if (provider is SetRelayStateCommand)
            {
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(10);
                    // A nonzero first payload byte turns the power strip on; a zero byte turns it
                    // off.
                    PowerStripIsActive = (provider.GetCommandPayload()[0] != 0x00);
                    provider.ProcessResponse([0x00, 0x00]);
                    provider.Finished();
                });
            }
			else 
            {
				// Any other command type is only acknowledged and has no simulated effect.
				BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
				{
					Thread.Sleep(10);
					provider.ProcessResponse([0x00, 0x00]);
					provider.Finished();
				});
			}
		}

        /// <summary>
        /// The stored and published status is locked whenever LockStuckLocked is set, and open
        /// whenever DoorSensorFailedOpen is set. For example, (false, false, true) with
        /// LockStuckLocked becomes (false, true, true). The mock UI properties below take newStatus
        /// unadjusted, so they show the physical state.
        /// </summary>
        public void TestDoorStatusInterface(DoorStatusData newStatus)
        {
            // Do not allow lock sensor "failure" to unlock the software
            mLastDoorStatus = new DoorStatusData(newStatus.UnlockingInProcess, newStatus.IsLocked || LockStuckLocked,
                !DoorSensorFailedOpen && newStatus.IsClosed);

            // Before a successful init the status is stored but not logged, mirrored or published.
            if (SuccessfulInit)
            {
                Log.Write(mLastDoorStatus.LogInfo());

                if (newStatus != null)
                {
                    DoorIsOpen = !newStatus.IsClosed;
                    Locked = newStatus.IsLocked;
                    LockEnergized = newStatus.UnlockingInProcess;

                    // Makes the mock's door and relock commands re-evaluate CanExecute against the
                    // new property values.
                    ThreadHelper.RefreshCommandCanExecute();
                }

                // Subscribers run on a background task, not on the caller's thread, and receive
                // the adjusted stored status.
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    DoorStatusUpdated?.Invoke(mLastDoorStatus);
                });
            }
        }

        /// <summary>
        /// Turning the fault on republishes the status as open at once. Turning it off publishes
        /// nothing, so the reported open state lasts until the next status pass. PropertyChanged
        /// fires even when the value is unchanged.
        /// </summary>
        public bool DoorSensorFailedOpen
        {
            get => mDoorSensorFailedOpen;
            set
            {
                if (value != mDoorSensorFailedOpen)
                {
                    mDoorSensorFailedOpen = value;

                    if (mDoorSensorFailedOpen)
                        TestDoorStatusInterface(new DoorStatusData(mLastDoorStatus.UnlockingInProcess, mLastDoorStatus.IsLocked, false));
                }
                OnPropertyChanged();
            }
        }

        public bool RelockAtDeenergized
        {
            get => mRelockAtDeenergized;
            set
            {
                mRelockAtDeenergized = value;
                OnPropertyChanged();
            }
        }

        public bool LockStuckLocked
        {
            get => mLockStuckLocked;
            set
            {
                mLockStuckLocked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Clears the unlocking flag. If RelockAtDeenergized is set and the stored status is still
        /// unlocked, a locked status follows 500 ms later. LockStuckLocked already makes the stored
        /// status locked, so no relock is scheduled then.
        /// </summary>
        private void FinishLockEnergize()
        {
            var newStatus = new DoorStatusData(false, mLastDoorStatus.IsLocked, mLastDoorStatus.IsClosed);

            TestDoorStatusInterface(newStatus);
            if (RelockAtDeenergized && !mLastDoorStatus.IsLocked)
            {
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(500);
                    TestDoorStatusInterface(new DoorStatusData(mLastDoorStatus.UnlockingInProcess, true, mLastDoorStatus.IsClosed));
                });
            }
        }

        #endregion DoorStatusProvider

        #region BatteryStatusProvider
        public IBatteryStatusProvider BatteryStatusInterface
        {
            // Exposes the battery simulator only when the base class reports it valid; the setter
            // always throws.
            get => BatterySystemValidForReturn() ? BatterySystem : null;
            set => throw new NotSupportedException();
        }
        #endregion BatteryStatusProvider

        #region RFID reader

        private void SetDefaultReaderConfig(int rfidReadTimeMilliSecs)
        {
            // Built as an object and then serialized and passed to SetConfiguration, so defaults
            // take the same deserialization path as an external configuration string.
            var defaultConfig = new RfidConfigSettings
            {
                ReadPower = 3000,
                Session = Session.S0,
                Tari = Tari.TARI_25US,
                LinkFrequency = LinkFrequency.LINK250KHZ,
                UseDynamicQ = true,
                StaticQ = 7,
                TagEncoding = TagEncoding.FM0,
                Target = Target.AB,
                AntennaTargetSetting = RfidAntennaTargetSettings.AutoTargetAll,
                DefaultScanTimeMsecs = rfidReadTimeMilliSecs
            };
            SetConfiguration(ThingMagicReaderSettingsSerializer.SerializeToString(defaultConfig));
        }

        public IHardwareInitializer GetTagReaderInitializer(WcfDeviceParameters deviceParameters)
        {
            SetDefaultReaderConfig(deviceParameters.RfidReadTimeMilliSecs);
            // The mock init succeeds unless ReaderInitError is set, takes five seconds and reports
            // to OnTagReaderInitializeResult.
            return new HardwareInitializerMock(!ReaderInitError, initDelaySeconds: 5, mockUtilityCallback: OnTagReaderInitializeResult, statusBaseMessage: "Simulating HW init");
        }

        /// <summary>
        /// All arguments except the callback are ignored; Success is reported after one second.
        /// </summary>
        public void Shutdown(int removePowerSeconds, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                Thread.Sleep(1000);
                callback?.Invoke(ConditionCodes.Success);
            });
        }

        /// <summary>
        /// The failure flag is not cleared here. Every scan throws while it is set, until its
        /// property changes or a reader init succeeds. Otherwise the call blocks for the requested
        /// time and returns the injected set.
        /// </summary>
        public RfidReadSet ReadTags(int millisecToRead)
        {
            if (SimulateReadFailureAtNextScan)
            {
                throw new ThingMagic.ReaderException("Simulated read failure");
            }
            Thread.Sleep(millisecToRead);
            return mNextReadData;
        }

        public void InjectTagReadData(RfidReadSet data)
        {
            mNextReadData = data;
        }

        public bool SimulateReadFailureAtNextScan
        {
            get => mSimulateReadFailureAtNextScan;
            set
            {
                mSimulateReadFailureAtNextScan = value;
                OnPropertyChanged();
            }
        }

		public string GetReaderInfo()
		{
			return "This is a software simulated RFID tag reader";
		}

		public void ConfigureRegion()
		{
		}

		/// <summary>
		/// GetConfigurationString serializes these settings back, so the two methods round-trip a
		/// configuration.
		/// </summary>
		public void SetConfiguration(string serializedConfigString)
        {
            mCurrentSettings = ThingMagicReaderSettingsSerializer.DeserializeFromString(serializedConfigString);
        }

		public string GetConfigurationString()
		{
			return ThingMagicReaderSettingsSerializer.SerializeToString(mCurrentSettings);
		}

		/// <summary>
		/// Returns this object only after a successful init; assigned values are discarded.
		/// </summary>
		public IHardwareCommandExecuter SystemPowerControllerInterface
        {
            get => SuccessfulInit ? this : null;
            set => _ = value;
        }

		public ITagReader TagReaderInterface
        {
            // Returns null before a successful init or after null was assigned; assigning any
            // non-null value re-enables the reader.
            get => (mTagReaderInterfaceIsGood && SuccessfulInit) ? this : null;
			set
			{
                if (value == null)
                    mTagReaderInterfaceIsGood = false;
                else
				    mTagReaderInterfaceIsGood = true;
				Log.Write($"TagReaderInterface set in simulator.  InterfaceIsGood = {mTagReaderInterfaceIsGood}");
            }
        }

        /// <summary>
        /// A successful reader init clears the simulated scan failure and re-enables the reader
        /// interface.
        /// </summary>
        private void OnTagReaderInitializeResult(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Success)
            {
                SimulateReadFailureAtNextScan = false;
                this.TagReaderInterface = this;
            }
        }

        public void UnlockDoor(Action<CommandResults> callback)
        {
            // Goes through the same simulated unlock sequence in SendCommandToDevice.
            SendCommandToDevice(new UnlockDoorCommand(callback, 2000));
        }

        public void DoorStatusRequest(Action<CommandResults> callback)
        {
            SendCommandToDevice(new DoorStatusRequestCommand(callback));
        }

        public bool ReaderInitError
        {
            get => mReaderInitError;
            set
            {
                mReaderInitError = value;

                // While an initialization is in progress, any assignment selects RfidReaderFailure
                // as the result the base class will report.
                if (IsInitializing)
                    SelectedInitResult = ConditionCodes.RfidReaderFailure;
                OnPropertyChanged();
            }
        }

        public bool PowerStripIsActive
        {
            get => mPowerStripIsActive;
            set
            {
                mPowerStripIsActive = value;
                OnPropertyChanged();
            }
        }

        public void SetGpOutput(int portNumber, bool state)
        {
            throw new NotSupportedException();
        }
        #endregion RFID reader
        /// <summary>
        /// Explicit interface member that forwards to the base class DeviceId.
        /// </summary>
        int IHardwareCommandExecuter.DeviceId => base.DeviceId;

        #region UI Specific To Mock

        public bool DoorIsOpen
        {
            get => mDoorIsOpen;
            set
            {
                mDoorIsOpen = value;
                OnPropertyChanged();
            }
        }

        public bool Locked
        {
            get => mLocked;
            set
            {
                mLocked = value;
                OnPropertyChanged();
            }
        }

        public bool LockEnergized
        {
            get => mLockEnergized;
            set
            {
                mLockEnergized = value;
                OnPropertyChanged();
            }
        }

        public bool UnlockedWithKey
        {
            get => mUnlockedWithKey;
            set
            {
                mUnlockedWithKey = value;
                OnPropertyChanged();
            }
        }

        public bool NoLockAtDoorCloseError
        {
            get => mNoLockAtDoorCloseError;
            set
            {
                mNoLockAtDoorCloseError = value;
                OnPropertyChanged();
            }
        }

        public bool ManuallyEditingTags
        {
            get => mManuallyEditingTags;
            set
            {
                mManuallyEditingTags = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A change rebuilds the injected read set at once, so the next scan adds or drops the
        /// diagnostic tag.
        /// </summary>
        public bool IncludeDiagnosticTag
        {
            get => mIncludeDiagnosticTag;
            set
            {
                if (mIncludeDiagnosticTag != value)
                {
                    mIncludeDiagnosticTag = value;
                    InjectToolDataIntoHardware();
                    OnPropertyChanged();
                }
            }
        }

        public ICommand OpenDoorCommand { get; }

        /// <summary>
        /// Opening needs a closed door, no tag editing, and a lock that is open, overridden by key,
        /// or energized. For example, Locked and LockEnergized both true allows opening during the
        /// roughly six-second unlock window.
        /// </summary>
        private bool OpenDoorCommandCanExecute()
        {
            return !DoorIsOpen && !ManuallyEditingTags && (!Locked || UnlockedWithKey || LockEnergized);
        }

        private void OpenDoorCommandExecute()
        {
            // Keeps the energized and lock flags and reports the door open. The display list is
            // reloaded from the database while the door is open.
            var newStatus = new DoorStatusData(LockEnergized, Locked, false);
            Log.Write(newStatus.LogInfo());
            TestDoorStatusInterface(newStatus);
            LoadToolDataForDisplay();
        }

        public ICommand CloseDoorCommand { get; }

        private bool CloseDoorCommandCanExecute()
        {
            return DoorIsOpen && !ManuallyEditingTags;
        }

        private void CloseDoorCommandExecute()
        {
            // The read set is rebuilt before the closed status is published, so tools marked
            // absent while the door was open are missing from the next scan. The lock engages
            // unless NoLockAtDoorCloseError or UnlockedWithKey is set; with both false, IsLocked
            // is true.
            InjectToolDataIntoHardware();
            TestDoorStatusInterface(new DoorStatusData(LockEnergized, !NoLockAtDoorCloseError && ! UnlockedWithKey, true));
        }

        public ICommand ManualTagChangeCommand { get; }

        private bool ManualTagChangeCommandCanExecute()
        {
            // Tags can only be edited by hand while the door is closed.
            return !DoorIsOpen;
        }

        private void ManualTagChangeCommandExecute()
        {
            // Entering edit mode reloads tools from the database. Leaving it pushes the edited
            // list into the read set.
            ManuallyEditingTags = !ManuallyEditingTags;
            if (ManuallyEditingTags)
                LoadToolDataForDisplay();
            else
                InjectToolDataIntoHardware();
        }

        public ICommand SpontaneousRelockCommand { get; }

        private bool SpontaneousRelockCommandCanExecute()
        {
            // Relock is offered only when the lock is open and not energized.
            return (!Locked && !LockEnergized);
        }

        private void SpontaneousRelockCommandExecute()
        {
            // Forces the lock engaged while keeping the door position and energized flag.
            var newStatus = new DoorStatusData(LockEnergized, true, !DoorIsOpen);
            Log.Write(newStatus.LogInfo());
            TestDoorStatusInterface(newStatus);
        }

        /// <summary>
        /// Reads the tagged tools at this device's location. ToolData is assigned through the UI
        /// thread helper because the mock UI binds to it.
        /// </summary>
        private void LoadToolDataForDisplay()
        {
            List<TagEmulatorDataDisplay> tools;
            using (var conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                conn.Open();
                tools = new ToolControlGUI.Tools.DisplayClasses.ToolDisplayGetter(conn, mDeviceInfo.UserDefinedFieldCache)
                    .FilterByLocationId(mDeviceInfo.DeviceLocation.Id)
                    .Where(t => t.ToolInfo.Tag != null)
                    .Select(t => new TagEmulatorDataDisplay(t))
                    .ToList();
            }

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => { ToolData = new ObservableCollectionRange<TagEmulatorDataDisplay>(tools); });
        }

        private void InjectToolDataIntoHardware()
        {
            // Only tools that are not marked absent and have a tag contribute to the read set.
            var tagData = ToolData.Where(td => !td.IsAbsent && td.Tag != null)
                .Select(td => td.Tag)
                .ToList();

            if (IncludeDiagnosticTag)
            {
                // Uses the device's configured diagnostic tag, or the literal default when none is
                // configured.
                var tag = mDeviceInfo.DeviceParameters.RfidDiagnosticTag;
                if (tag != null)
                    tagData.Add(tag);
                else
                    tagData.Add("D1A6"); //  Default tag
            }

            // Replaces the previous read set entirely; the next ReadTags returns exactly these
            // tags.
            var simReadResult = new RfidReadSet(tagData);
            InjectTagReadData(simReadResult);
        }

        public ObservableCollectionRange<TagEmulatorDataDisplay> ToolData
        {
            get => mToolData;
            private set
            {
                mToolData = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollectionRange<TagEmulatorDataDisplay> mToolData;
        #endregion UI Specific To Mock
    }
}
