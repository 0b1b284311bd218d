/*
 * Observable on/off LED state whose IsOn setter raises PropertyChanged only when the value
 * actually changes.
 */
namespace ToolControlDevice.Hardware.RotaryTambour
{
    public class TambourLedMock : Common.NotifyPropertyChangedBase
    {
        #region Fields - private

        private bool mIsOn;

        #endregion

        #region Properties - public

        public bool IsOn
        {
            get => mIsOn;
            set
            {
                if (mIsOn != value)
                {
                    mIsOn = value;
                    OnPropertyChanged(nameof(IsOn));
                }
            }
        }

        #endregion

        #region C'tors - public

        public TambourLedMock()
        {
        }

        #endregion
    }
}
