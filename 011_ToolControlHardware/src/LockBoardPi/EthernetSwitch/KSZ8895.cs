using System;

using System.Threading.Tasks;

namespace ToolControlHardware.LockBoardPi.EthernetSwitch
{
    /// <summary>
    /// Driver for the KSZ8895 Ethernet switch over SPI. It only writes: reads throw
    /// NotSupportedException. Connect must run before StartSwitch, because mDevice is set there.
    /// </summary>
    public class KSZ8895 : IDisposable
    {
        public enum Registers : int
        {
            ChipId0 = 0x0,
            ChipId1_StartSwitch = 0x1,

            // Remote port status
            Port1Status0 = 0x19,
            Port1Status1 = 0x1E,

            Port2Status0 = 0x29,
            Port2Status1 = 0x2E,

            Port3Status0 = 0x39,
            Port3Status1 = 0x3E,

            Port4Status0 = 0x49,
            Port4Status1 = 0x4E,

            Port5Status0 = 0x59,
            Port5Status1 = 0x5E,
        }

        // Reset is accomplished by pulling KSZ8895 /RESET low
        // POWER_DOWN_MS: Ensures power stabilized
        private const int POWER_DOWN_MS = 100;
        // RESET_WIDTH_MS: Time reset is held low before releasing
        // Doesn't need to be super long, just needs to be long enough for the device to detect
        // that it's a real reset
        private const int RESET_WIDTH_MS = 100;
        // This time is mandated by the switch spec, and is dependent on the crystal or oscillator
        // used by the switch itself
        private const int RESET_RECOVERY_MS = 1000;

        private readonly byte mChannel;
        private ISpiHal mSpiHal;
        private ISpiWriter mDevice;
        private readonly Action<bool> mPowerDownController;
        private readonly Action<bool> mResetController;
        private bool mIsPowerOn = false;

        public KSZ8895(byte channel, Action<bool> powerDownController, Action<bool> resetController, ISpiHal spiHal)
        {
            mChannel = channel;
            mSpiHal = spiHal;
            mPowerDownController = powerDownController;
            mResetController = resetController;
        }

        public void Dispose()
        {
            if (mSpiHal != null)
            {
                mSpiHal.Dispose();
                mSpiHal = null;
            }
        }

        public void Reset()
        {
            // Order matters: reset is asserted while power is down, power returns with reset still
            // held, then reset is released. Total blocking time is 100 + 100 + 1000 = 1200 ms.
            IsPowerOn = false;
            mResetController(true);
            Task.Delay(POWER_DOWN_MS).Wait();
            IsPowerOn = true;
            Task.Delay(RESET_WIDTH_MS).Wait();
            mResetController(false);
            Task.Delay(RESET_RECOVERY_MS).Wait();
        }

        /// <summary>
        /// Setting the property drives the power-down line with the inverse value, so true releases
        /// power-down.
        /// </summary>
        public bool IsPowerOn
        {
            get => mIsPowerOn;
            set
            {
                mIsPowerOn = value;
                mPowerDownController(!mIsPowerOn);
            }
        }

        public async Task Connect()
        {
            // 6,250,000 Hz stays within the write limit noted on this line. Reads could run
            // faster, but this driver does not read.
            mDevice = await mSpiHal.Connect(mChannel, 6250000);  //5-6.25 MHz max, 10 MHz for reads only
            Reset();
        }

        // Tells the ethernet switch to turn on the switching fabric.  Ports will not communicate until this function is called.
        public void StartSwitch()
        {
            // Writing the start flag sets the whole register to 0x01.
            Write(Registers.ChipId1_StartSwitch, (byte)ChipId0_StartSwitchFlags.StartSwitch);
            ErrataWorkAround();
        }

        /// <summary>
        /// Writes each data byte to the register at the same index in addr, so both arrays must
        /// stay the same length (17) and in step. This runs right after the start flag is written.
        /// </summary>
        private void ErrataWorkAround()
        {
            //                             PHY1AB            PHY2AB              PHY3AB              PHY4AB              PHY 5 AA
            byte[] data = new byte[] { 0x01, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x08, 0x08, 0x08, 0x08, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00 };

            // This is used to workaround a known errata for the KSZ8895 where 0xEC and 0xED registers are not set
            // as expected.  See for additional detail http://ww1.microchip.com/downloads/en/DeviceDoc/80000687B.pdf
            //                             PHY1AB            PHY2AB              PHY3AB              PHY4AB              PHY 5 AA
            byte[] addr = new byte[] { 0x47, 0x27, 0x37, 0x47, 0x27, 0x37, 0x79, 0x1D, 0x2D, 0x3D, 0x4D, 0x5D, 0x1D, 0x2D, 0x3D, 0x4D, 0x5D };
            for (int ii = 0; ii < data.Length; ii++)
            {
                Write((Registers)addr[ii], data[ii]);
            }

        }

        [Flags]
        private enum ChipId0_StartSwitchFlags : int
        {
            StartSwitch = 0x01,
        }
        private enum Commands : int
        {
            Write = 0x02,
            Read = 0x03
        }
        private void Write(Registers register, byte data)
        {
            // Each SPI frame is three bytes: write opcode 0x02, register address, value.
            mDevice.Write((byte)Commands.Write, (byte)register, data);
        }

        public byte Read(Registers register)
        {
            throw new NotSupportedException("Enet Switch read not supported due to switches not being populated on some boards due to shortages.");
        }

        [Flags]
        public enum Port_Status1Flags
        {
            MDI = 0x80,
            AN_Done = 0x40,
            LinkGood = 0x20,
            FlowControlCapable = 0x10,
            FullDuplex100BTCapable = 0x08,
            HalfDuplex100BTCapable = 0x04,
            FullDuplex10BTCapable = 0x02,
            HalfDuplex10BTCapable = 0x01,
        }

        public Port_Status1Flags GetPortStatus1(int port)
        {
            throw new NotSupportedException("Enet Switch read not supported due to switches not being populated on some boards due to shortages.");
        }
    }
}
