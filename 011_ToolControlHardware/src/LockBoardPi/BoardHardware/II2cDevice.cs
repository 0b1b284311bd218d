using System.Threading.Tasks;

namespace ToolControlHardware.LockBoardPi.BoardHardware
{
    /// <summary>
    /// Buffer lengths set how many bytes each transfer moves; the caller sizes them.
    /// </summary>
    public interface II2cOps
    {
        void Write(byte[] buffer);
        void Read(byte[] buffer);
        /// <summary>
        /// Sends the command byte, then fills the buffer from the same device.
        /// </summary>
        void WriteRead(byte command, byte[] buffer);
    }
    public interface II2cProvider
    {
        /// <summary>
        /// Initialize a I2C device with a specific address.
        /// </summary>
        /// <param name="slaveAddress">The address of the I2C device</param>
        /// <returns>A I2C device object</returns>
        Task<II2cOps> Connect(int slaveAddress);
        /// <summary>
        /// Devices handed out by Connect are used through this provider, so dispose it only after
        /// they are done.
        /// </summary>
        void Dispose();
    }
}
