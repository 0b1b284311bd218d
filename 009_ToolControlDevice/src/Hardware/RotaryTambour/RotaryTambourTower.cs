/*
 * Holds one tower's controller, door monitor, camera and board version under a device index, and
 * releases the controller and monitor when disposed.
 */
namespace ToolControlDevice.Hardware.RotaryTambour
{
    public class RotaryTambourTower : IRotaryTambourTower, System.IDisposable
    {
        public RotaryTambourTower(int deviceIndex)
        {
            DeviceIndex = deviceIndex;
        }

        /// <summary>
        /// Null members are skipped by the null-conditional calls; the web camera provider is not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            ((System.IDisposable)RotaryControlInterface)?.Dispose();
            DoorController?.Dispose();
        }

        public IRotaryTambourController RotaryControlInterface { get; set; }
        public string BoardVersion { get; set; }
        public Operations.OpenAndCloseDoorMonitor DoorController { get; set; }
        public ToolControlGUI.HardwareInterfaces.WebCam.IWebCameraProvider WebCameraInterface { get; set; }
        public int DeviceIndex { get; set; }
    }
}
