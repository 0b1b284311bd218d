/*
 * Lets an object hold a settable reference to a web camera provider.
 */
namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    public interface IWebCamParent
    {
        IWebCameraProvider WebCameraInterface { get; set; }
    }
}
