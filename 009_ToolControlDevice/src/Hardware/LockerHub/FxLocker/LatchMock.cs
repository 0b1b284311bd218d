/*
 * Simulates one FX latch for the mock locker view. The key, solenoid and jam flags each call
 * UpdateDoorOpenState after they change, and that method drives IsDoorOpen. IsDoorOpen raises
 * DoorOpenChanged whenever the stored open state actually flips. Commands bound from the FX menu
 * let a user close the door, toggle the key, jam and dead states, and publish a mock door scan
 * through the event manager from the injected info. The converter at the end maps LED states to
 * brushes for display. Every setter raises PropertyChanged on each write, even when the value is
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Shared;
using ToolControlGUI.WpfResources.Converters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{

    /// <summary>
    /// Mock class for FX Latch assemblies
    /// </summary>
    public class LatchMock : NotifyPropertyChangedBase, IFxLockerVmItem
    {
        /// <summary>
        /// Keeps info so ScanDoorCodeCommandExecute can publish through its event manager later.
        /// Each command shares info's error handler factory but gets its own ConditionLocations
        /// value.
        /// </summary>
        public LatchMock(IDisplayManagerInfo info, bool displayIndicatorsHorizontal)
        {
            mInfo = info;
            DisplayIndicatorsHorizontal = displayIndicatorsHorizontal;

            // Can only run while the door reads open. WPF re-queries CanExecute on its own, so the
            // menu item enables again once the door opens.
            CloseLatchCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CloseLatchFromFxMenuBindingFailed)
            {
                CanExecuteDelegate = x => IsDoorOpen,
                ExecuteDelegate = x => CloseLatchCommandExecute()
            };

            ToggleLatchKeyStateCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToggleLatchKeyStateFromFxMenuBindingFailed)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ToggleLatchKeyStateCommandExecute()
            };

            ToggleJammedStateCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToggleJammedFromFxMenuBindingFailed)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ToggleJammedStateCommandExecute()
            };

            ScanDoorCodeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MockDoorScanFromMenuBindingFailed)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ScanDoorCodeCommandExecute()
            };

            // Turning a latch dead forces both LEDs off through the IsDead setter. Turning it back
            // on leaves the LEDs off until something sets them again.
            ToggleDeadDoorCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToggleDeadDoorFromFxMenuBindingFailed)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => { IsDead = !IsDead; }
            };
        }

        /// <summary>
        /// Passes the latch itself so a listener can read Address and the new IsDoorOpen. It is
        /// never raised for writes that leave the state as it was.
        /// </summary>
        public event Action<LatchMock> DoorOpenChanged;

        public ICommand CloseLatchCommand { get; }
        public ICommand ToggleLatchKeyStateCommand { get; }
        public ICommand ToggleJammedStateCommand { get; }

        public ICommand ScanDoorCodeCommand { get; }
        public ICommand ToggleDeadDoorCommand { get; }

        // properties for the details dialog
        public bool IsKeyUnlocked
        {
            get => mIsKeyUnlocked;
            set
            {
                mIsKeyUnlocked = value;
                OnPropertyChanged("IsKeyUnlocked");
                // Clearing the key or solenoid flag does not close the door, because
                // UpdateDoorOpenState only opens an unjammed door or closes a jammed one.
                UpdateDoorOpenState();
            }
        }

        public bool IsSolenoidEnergized
        {
            get => mIsSolenoidEnergized;
            set
            {
                mIsSolenoidEnergized = value;
                OnPropertyChanged("IsSolenoidEnergized");
                UpdateDoorOpenState();

            }
        }

        public bool IsDoorOpen
        {
            get => mIsDoorOpen;
            set
            {
                //set door open at all times unless door is considered "Fully closed" 
                //(When, door is closed [!value], and was open to begin with [mIsDoorOpen], and not jammed[!mIsDoorJammed], 
                //and either the solenoid is not energized AND the key is locked)
                if (value || !mIsDoorOpen || mIsDoorJammed || (!IsKeyUnlocked && !IsSolenoidEnergized))
                {
                    // The guard rejects only one transition: closing an open, unjammed door while
                    // the key is unlocked or the solenoid is energized. Example: the door is open
                    // with the solenoid energized, and false is written. All four terms are false,
                    // so the door stays open. Once the solenoid is de-energized, the same write
                    // succeeds.
                    bool changed = value != mIsDoorOpen;

                    mIsDoorOpen = value;
                    if (changed) 
                        DoorOpenChanged?.Invoke(this);
                }

                // Raised even when the write was rejected, so a bound control that tried to close
                // the door re-reads the still-open value.
                OnPropertyChanged("IsDoorOpen");
            }
        }

        public bool IsDoorJammed
        {
            get => mIsDoorJammed;
            set
            {
                mIsDoorJammed = value;
                OnPropertyChanged("IsDoorJammed");
                UpdateDoorOpenState();
            }
        }

        public LedStatesDralaNix Led1State
        {
            get => mLed1State;
            set
            {
                mLed1State = value;
                OnPropertyChanged("Led1State");
            }
        }

        public LedStatesDralaNix Led2State
        {
            get => mLed2State;
            set
            {
                mLed2State = value;
                OnPropertyChanged("Led2State");
            }
        }

        public int Address
        {
            get => mAddress;
            set
            {
                mAddress = value;
                OnPropertyChanged("Address");
            }
        }

        public bool IsSelected { get; set; }

        public bool Addressable { get; } = true;

        public bool IsDead
        {

            get => mIsDead;

            set
            {
                mIsDead = value;
                OnPropertyChanged("IsDead");

                // Blanking the LEDs here goes through their setters, so the view updates both
                // indicators.
                if (IsDead)
                {
                    Led1State = LedStatesDralaNix.Off;
                    Led2State = LedStatesDralaNix.Off;
                }
            }
        }

        public string Description
        {
            get => mDescription;
            set
            {
                mDescription = value;
                OnPropertyChanged("Description");
            }
        }

        public CompartmentTypes CompartmentType
        {
            get => mCompartmentType;
            set
            {
                mCompartmentType = value;
                OnPropertyChanged("CompartmentType");
            }
        }

        public bool DisplayIndicatorsHorizontal { get; }
        #region private region

        /// <summary>
        /// Result per case: an unjammed door with the key unlocked or the solenoid energized is
        /// opened, and a jammed door is closed. In every other case the state is left alone.
        /// Example: jamming an open door closes it, because the IsDoorOpen guard always accepts
        /// writes on a jammed latch. Unjamming it while the solenoid is still energized opens it
        /// again.
        /// </summary>
        private void UpdateDoorOpenState()
        {
            if (!IsDoorJammed)
            {
                //  if the door is not jammed and the solenoid is engaged or the key is unlocked, open the door
                if (IsSolenoidEnergized || IsKeyUnlocked)
                {
                    if (!IsDoorOpen)
                        IsDoorOpen = true;
                }
            }

            //a jammed door is reported as not open
            if (IsDoorJammed && IsDoorOpen)
                IsDoorOpen = false;
        }

        private void CloseLatchCommandExecute()
        {
            // The message is logged before the write, and the IsDoorOpen guard decides whether the
            // door actually closes.
            if (IsDoorOpen) Log.Write($"Latch Mock {Address} Closed");

            IsDoorOpen = false;
        }

        private void ToggleLatchKeyStateCommandExecute()
        {
            // Going through the setter means unlocking the key opens an unjammed closed door
            // immediately.
            IsKeyUnlocked = !IsKeyUnlocked;

            Log.Write($"Latch Mock {Address} IsKeyUnlocked state changed to {IsKeyUnlocked}");
        }

        private void ToggleJammedStateCommandExecute()
        {
            // Jamming an open door closes it through UpdateDoorOpenState. Unjamming re-runs the
            // same check and may reopen it.
            IsDoorJammed = !IsDoorJammed;

            Log.Write($"Latch Mock {Address} door jammed state changed to {IsDoorJammed}");
        }

        private void ScanDoorCodeCommandExecute()
        {
            Log.Write($"Broadcasting mock door scan for address {Address}");
            // This publishes the same payload a real door barcode scan would, with the door prefix
            // followed by the decimal address, and marks the source as Zebra.
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData(BarCodeScanProcessor.DoorCodePrefix + Address, UserScanSources.Zebra));
        }

        private bool mIsKeyUnlocked;
        private bool mIsSolenoidEnergized;
        private bool mIsDoorOpen;
        private bool mIsDoorJammed;
        private bool mIsDead;
        private string mDescription;

        private CompartmentTypes mCompartmentType;
        private readonly IDisplayManagerInfo mInfo; //used to publish door scans

        /// <summary>
        /// LEDs start Off, the same state a dead latch is forced into.
        /// </summary>
        private LedStatesDralaNix mLed1State = LedStatesDralaNix.Off;
        private LedStatesDralaNix mLed2State = LedStatesDralaNix.Off;

        /// <summary>
        /// Stays FxLockerItem.UnassignedAddress until the owner sets Address. A scan published
        /// before then carries that value after the door prefix.
        /// </summary>
        private int mAddress = FxLockerItem.UnassignedAddress;
        #endregion
    }

    /// <summary>
    /// Shows only the LED color, so solid, slow blink and fast blink of one color look the same.
    /// Each brush is cloned so a binding gets its own modifiable copy rather than the shared frozen
    /// instance from Brushes.
    /// </summary>
    public class LedStateDralaNixToColorConverter : IValueConverter
    {
        /// <summary>
        ///     Converts a <see cref="LedStatesDralaNix"/> to a <see cref="System.Windows.Media.Brush"/>
        /// </summary>
        /// <returns>UnsetValue if value has bad binding, is null or is unknown, otherwise the brush matching the LED color</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or broken binding yields UnsetValue, so the target falls back to its default
            // brush instead of throwing on the unboxing below.
            if (ConverterUtils.ValueHasBadBinding(value) || value == null)
                return System.Windows.DependencyProperty.UnsetValue;

            // A value is unboxed as LedStatesDralaNix, and any state not listed here falls through
            // to UnsetValue after the switch.
            switch ((LedStatesDralaNix)value)
            {
                case LedStatesDralaNix.Off:
                    return System.Windows.Media.Brushes.Gray.Clone();
                case LedStatesDralaNix.AmberSolid:
                case LedStatesDralaNix.AmberFastBlink:
                case LedStatesDralaNix.AmberSlowBlink:
                    return System.Windows.Media.Brushes.Orange.Clone();
                case LedStatesDralaNix.GreenSolid:
                case LedStatesDralaNix.GreenFastBlink:
                case LedStatesDralaNix.GreenSlowBlink:
                    return System.Windows.Media.Brushes.Green.Clone();
                case LedStatesDralaNix.RedSolid:
                case LedStatesDralaNix.RedFastBlink:
                case LedStatesDralaNix.RedSlowBlink:
                    return System.Windows.Media.Brushes.Red.Clone();
                // NoChange gets blue, a color no real LED state uses, so it stands apart from the
                // actual LED colors in the mock view.
                case LedStatesDralaNix.NoChange:
                    return System.Windows.Media.Brushes.Blue.Clone();
            }

            return System.Windows.DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Used only for one-way bindings from LED state to brush; a two-way binding would
            // throw here.
            throw new NotSupportedException();
        }
    }
}
