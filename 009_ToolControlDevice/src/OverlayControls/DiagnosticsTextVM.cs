/*
 * Shows a fixed title and message in a device overlay, and returns that same message from
 * GetQrString, so the QR content equals the displayed text.
 */
using GuiShared;
using GuiShared.ViewModels;

namespace ToolControlDevice.OverlayControls
{
    public class DiagnosticsTextVM : AbstractStandardDeviceOverlayBaseVM
    {
        public string MessageText { get; }
        
        public DiagnosticsTextVM(string titleText, string messageText, IDisplayManagerBase info) :
            base(titleText, info)
        {
            MessageText = messageText;
        }
        
        protected override string GetQrString()
        {
            return MessageText;
        }
    }
}
