using System;
using System.Device.Gpio;
using System.Device.I2c;
using System.Device.Spi;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.BoardHardware;
using ToolControlHardware.LockBoardPi.EthernetSwitch;
using ToolControlHardware.LockBoardPi.PC_Communication;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;

namespace ToolControlHardware.LockBoardPi.Mediator
{
    /// <summary>
    /// The mediator for the Raspberry Pi lock board: GPIO, I2C (bus 1) and SPI (bus 0) through
    /// System.Device.Gpio, and the PC link through the board's own HardwareInterface. Without a
    /// board, the cameras, the Ethernet switch and the illumination are bypassed.
    /// </summary>
    public class PiMediator : Mediator
    {
        private const int I2C_BUS_ID = 1;
        private const int SPI_BUS_ID = 0;

        private readonly bool mIsBoardPresent;
        private readonly string mListenAddress;
        private readonly int mListenPort;
        private GpioController mGpioController;

        public PiMediator(bool isBoardPresent, string listenAddress, int listenPort)
        {
            mIsBoardPresent = isBoardPresent;
            mListenAddress = listenAddress;
            mListenPort = listenPort;
        }

        /// <summary>
        /// Sets up the hardware and opens the PC port; returns at once (see Mediator.Initialize).
        /// </summary>
        public void Start()
        {
            Initialize();
        }

        #region Platform

        // the PC copies the new program into the board's temp share under the firmware's file name
        protected override ICommandHandler CreateSoftwareUpdateHandler() =>
            new SelfUpdateHandler(Path.Combine(Path.GetTempPath(), new FileTypesLocator(FileTypes.LockBoardLinuxFirmware).FileName),
                Assembly.GetEntryAssembly().Location, Restart);
        protected override ushort BootloaderVersionId => FirmwareConsts.LockBoardPiLinuxVersion;
        protected override bool BypassEnetSwitch => !mIsBoardPresent;
        protected override bool BypassIllumination => !mIsBoardPresent;
        protected override bool BypassCameras => !mIsBoardPresent;
        protected override bool ResponsibleForGpioToKillPower => true;

        /// <summary>
        /// Lets go of the board and its port, starts the (updated) program with the same settings
        /// and ends this one.
        /// </summary>
        private void Restart()
        {
            Task.Run(() =>
            {
                var arguments = $"{(mIsBoardPresent ? "" : "-noboard ")}-address {mListenAddress} -port {mListenPort}";
                Dispose();
                Process.Start(new ProcessStartInfo(Assembly.GetEntryAssembly().Location, arguments) { UseShellExecute = false });
                Environment.Exit(0);
            });
        }

        // a console program has no dispatcher thread: run in place
        protected override void DispatcherInvoke(bool isHighPriority, Action theAction) => theAction();

        protected override void CreateInterruptHandler(GPIO_Definition pin, Action<bool> callback, bool isActiveLow)
        {
            mGpioController.RegisterCallbackForPinValueChangedEvent((int)pin, PinEventTypes.Rising | PinEventTypes.Falling,
                (sender, args) => callback((args.ChangeType == PinEventTypes.Rising) != isActiveLow));
        }

        protected override void GpioControllerInit()
        {
            mGpioController = new GpioController();
        }

        protected override void GpioControllerDispose()
        {
            mGpioController?.Dispose();
            mGpioController = null;
        }

        protected override void InitGpioPin(GPIO_Definition pin, bool isOutput, bool initialOutputIsHigh = false)
        {
            mGpioController.OpenPin((int)pin, isOutput ? PinMode.Output : PinMode.Input);
            if (isOutput)
            {
                ChangeGpio(pin, initialOutputIsHigh);
            }
        }

        protected override void ChangeGpio(GPIO_Definition pin, bool newState)
        {
            mGpioController?.Write((int)pin, newState ? PinValue.High : PinValue.Low);
        }

        protected override bool ReadGpioPin(GPIO_Definition pin)
        {
            return mGpioController.Read((int)pin) == PinValue.High;
        }

        protected override ISpiHal GetSpiProvider() => new SpiProvider();

        protected override II2cProvider GetI2cProvider() => new I2cProvider();

        protected override ICommandExchanger CommunicationHardwareLayerGetter() => new HardwareInterface(mListenAddress, mListenPort);

        #endregion Platform
        #region I2C and SPI

        private class I2cProvider : II2cProvider, II2cOps
        {
            private I2cDevice mDevice;

            public Task<II2cOps> Connect(int slaveAddress)
            {
                mDevice = I2cDevice.Create(new I2cConnectionSettings(I2C_BUS_ID, slaveAddress));
                return Task.FromResult<II2cOps>(this);
            }

            public void Write(byte[] buffer) => mDevice.Write(buffer);
            public void Read(byte[] buffer) => mDevice.Read(buffer);
            public void WriteRead(byte command, byte[] buffer) => mDevice.WriteRead(new[] { command }, buffer);

            public void Dispose()
            {
                mDevice?.Dispose();
                mDevice = null;
            }
        }

        private class SpiProvider : ISpiHal, ISpiWriter
        {
            private SpiDevice mDevice;

            public Task<ISpiWriter> Connect(byte channel, int frequency)
            {
                mDevice = SpiDevice.Create(new SpiConnectionSettings(SPI_BUS_ID, channel) { ClockFrequency = frequency });
                return Task.FromResult<ISpiWriter>(this);
            }

            public void Write(byte command, byte address, byte data) => mDevice.Write(new[] { command, address, data });

            public void Dispose()
            {
                mDevice?.Dispose();
                mDevice = null;
            }
        }

        #endregion I2C and SPI
    }
}
