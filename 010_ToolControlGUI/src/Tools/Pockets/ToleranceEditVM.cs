/*
 * Overlay for choosing between a default tolerance and a custom integer tolerance from -10 to 10.
 * A null initial value starts in default mode with the custom value at 0. The step commands only
 * act in custom mode and within the bounds, and toggling keeps the last custom value for when
 * custom mode is switched back on. Finish is enabled only when the choice differs from the initial
 * one. It reports whether the tolerance changed and the custom value, or null for default, while
 * Cancel always reports no change.
 */
using GuiShared;
using System;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Pockets
{
    public class ToleranceEditVM : AbstractStandardDeviceOverlayVM
    {
        private readonly int? mInitialCustomTolerance;

        private readonly Action<bool, int?> mResultCallback;

        private int mCustomTolerance;

        private bool mIsCustomTolerance;

        public ICommand IncreaseToleranceCommand { get; }

        public ICommand DecreaseToleranceCommand { get; }

        public ICommand ToggleIsCustomToleranceCommand { get; }

        public string DefaultValueString { get; }

        public ToleranceEditVM(string title, IDisplayManagerInfo info, int? initialCustomTolerance, string defaultString, Action<bool, int?> resultCallback)
            : base(title, info, 0)
        {
            mInitialCustomTolerance = initialCustomTolerance;
            mResultCallback = resultCallback;
            DefaultValueString = defaultString;

            if (mInitialCustomTolerance.HasValue)
            {
                mCustomTolerance = mInitialCustomTolerance.Value;
                mIsCustomTolerance = true;
            }
            else
            {
                mCustomTolerance = 0;
                mIsCustomTolerance = false;
            }

            IncreaseToleranceCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.IncreaseToleranceCommand_ToleranceEditVM,
                HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = x => { return IncreaseToleranceCommandCanExecute(); },
                ExecuteDelegate = x => { IncreaseToleranceCommandExecute(); }
            };
            DecreaseToleranceCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.DecreaseToleranceCommand_ToleranceEditVM,
                HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = x => { return DecreaseToleranceCommandCanExecute(); },
                ExecuteDelegate = x => { DecreaseToleranceCommandExecute(); }
            };
            ToggleIsCustomToleranceCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.ToggleIsCustomToleranceCommand_ToleranceEditVM,
                HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = x => { return true; },
                ExecuteDelegate = x => { ToggleIsCustomToleranceCommandExecute(); }
            };
        }

        private bool IncreaseToleranceCommandCanExecute()
        {
            // For example, at 10 increase is disabled, and in default mode neither step command
            // can run.
            return IsCustomTolerance && CustomTolerance < MaxToleranceLevel;
        }

        private void IncreaseToleranceCommandExecute()
        {
            // Checks the bounds again so a call that skips CanExecute still cannot step past 10.
            if (IncreaseToleranceCommandCanExecute())
            {
                CustomTolerance++;
            }
        }

        private bool DecreaseToleranceCommandCanExecute()
        {
            return IsCustomTolerance && CustomTolerance > MinToleranceLevel;
        }

        private void DecreaseToleranceCommandExecute()
        {
            if (DecreaseToleranceCommandCanExecute())
            {
                CustomTolerance--;
            }
        }

        public int CustomTolerance
        {
            get { return mCustomTolerance; }
            set
            {
                mCustomTolerance = value;
                OnPropertyChanged("CustomTolerance");
            }
        }

        public bool IsCustomTolerance
        {
            get 
            { 
                return mIsCustomTolerance; 
            }
            set
            {
                mIsCustomTolerance = value;
                OnPropertyChanged("IsCustomTolerance");
            }
        }

        private void ToggleIsCustomToleranceCommandExecute()
        {
            IsCustomTolerance = !IsCustomTolerance;
        }

        /// <summary>
        /// The bounds are fixed here and are not applied to the initial value passed to the
        /// constructor.
        /// </summary>
        public int MaxToleranceLevel
        {
            get { return 10; }
        }

        public int MinToleranceLevel
        {
            get { return -10; }
        }

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();

            // Runs after the base finish step and sends null when custom mode is off, whatever
            // value CustomTolerance still holds.
            mResultCallback?.Invoke(ToleranceChanged(), IsCustomTolerance ? CustomTolerance : default(int?));
        }

        protected override void CancelCommandExecute()
        {
            // The callback runs before the base cancel step, which is the reverse of the finish
            // order.
            mResultCallback?.Invoke(false, default(int?));

            base.CancelCommandExecute();
        }

        /// <summary>
        /// Worked cases: initial 3 kept at 3 in custom mode gives false; changed to 4 gives true;
        /// switched to default gives true. With an initial null, turning custom mode on gives true
        /// even at value 0, and staying in default mode gives false.
        /// </summary>
        private bool ToleranceChanged() => (mInitialCustomTolerance.HasValue && (!IsCustomTolerance || (IsCustomTolerance && mInitialCustomTolerance != CustomTolerance))) || (!mInitialCustomTolerance.HasValue && IsCustomTolerance);

        /// <summary>
        /// Finishing with nothing changed is blocked, so the callback from finish reports true
        /// whenever it can run.
        /// </summary>
        protected override bool FinishCommandCanExecute()
        {
            return ToleranceChanged();
        }
    }
}
