/*
 * Holds one RFID antenna port's transmit power and receive sensitivity for display, raising a
 * change notification whenever either value is set; the port number is fixed at construction.
 */
using Common;

namespace ToolControlDevice.Hardware.Portal.Diagnostics
{
    public class RfidAntennaConfigSettingsDisplay : NotifyPropertyChangedBase
    {
        private double mTxPowerDbm;
        private double mRxSensitivity;

        /// <summary>
        /// Assigns through the setters, so initial values take the same path as later edits.
        /// </summary>
        public RfidAntennaConfigSettingsDisplay(int portNumber, double txPowerDbm, double rxSensitivityDbm)
        {
            PortNumber = portNumber;
            TxPowerDbm = txPowerDbm;
            RxSensitivityDbm = rxSensitivityDbm;
        }

        public int PortNumber { get; }

        public double TxPowerDbm
        {
            get { return mTxPowerDbm; }
            set
            {
                mTxPowerDbm = value;
                OnPropertyChanged(nameof(TxPowerDbm));
            }
        }

        public double RxSensitivityDbm
        {
            get { return mRxSensitivity; }
            set
            {
                mRxSensitivity = value;
                OnPropertyChanged(nameof(RxSensitivityDbm));
            }
        }
    }
}
