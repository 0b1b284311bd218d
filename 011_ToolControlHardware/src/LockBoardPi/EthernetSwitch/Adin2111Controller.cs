/*
 * Connect asynchronously yields a writer for an SPI channel at a given frequency; each Write takes
 * a command, address and data byte.
 */
using System.Threading.Tasks;
using ToolControlHardware.LockBoardPi.IO_Expander;

namespace ToolControlHardware.LockBoardPi.EthernetSwitch
{
    public interface ISpiHal
    {
        Task<ISpiWriter> Connect(byte channel, int frequency);
        void Dispose();
    }
    public interface ISpiWriter
    {
        void Write(byte command, byte address, byte data);
    }
}
