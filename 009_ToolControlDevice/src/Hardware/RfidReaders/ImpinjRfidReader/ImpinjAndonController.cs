using System;
using ToolControlDevice.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.RfidReaders.ImpinjRfidReader
{
    /// <summary>
    /// PortalHAL communicates with the reader to control the andon.
    /// </summary>
    public class ImpinjAndonController : IPortalAndonController, IDisposable
    {
        private ITagReader mTagReader;

        public ImpinjAndonController(ITagReader tagReader)
        {
            this.mTagReader = tagReader;
        }

        // Implements IDisposable - nothing to clean up here
        public void Dispose()
        {  }

        /// <summary>
        /// Drives the lamps through the reader's general purpose outputs; with no reader the call
        /// does nothing.
        /// </summary>
        public void SetAndonLightState(bool greenIsOn, bool redIsOn)
        {
            if (mTagReader != null)
            {
                // The RFID area/communications light is wired to port 2 ("general purpose 2") on the reader.
                mTagReader.SetGpOutput(2, false);

                // The Andon lamp is wired to reader's GP output ports 1 (green) and 3 (red) 
                mTagReader.SetGpOutput(1, greenIsOn);  // GP1 is "green"
                mTagReader.SetGpOutput(3, redIsOn);  // GP3 is "red"
            }
        }
    }
}
