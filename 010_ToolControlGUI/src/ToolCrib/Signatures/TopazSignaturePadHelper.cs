/*
 * Checks whether a signature pad is connected when the configuration requires employee signatures,
 * and logs the outcome. When no signature is required, the check passes without touching the pad.
 */
using GuiShared;
using GuiShared.ViewModels;
using Common;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ToolCrib.Signatures
{
    public static class TopazSignaturePadHelper
    {
        public static bool CheckConnection(IDisplayManagerInfo info, WcfConfig config)
        {
            if (!config.RequireEmployeeSignature)
            {
                Log.Write("Topaz Signature Pad: Not required");
                return true;    // doesn't apply, good enough
            }

            // The flag is set inside the delegate and read after it, so it stays false unless the
            // delegate assigns it.
            bool padDetected = false;
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                using (var sigObj = new Topaz.SigPlusNET())
                {
                    // The pad counts as detected only if the state set here is read back
                    // unchanged; the pad object is disposed right after.
                    sigObj.SetTabletState(1);
                    padDetected = sigObj.GetTabletState() == 1;    
                }
            });
            if (padDetected)
            {
                Log.Write("Topaz Signature Pad: Detected");
            }
            else
            {
                Log.Write("Topaz Signature Pad: Not Detected");
                // A missing pad is also reported to the user in a message overlay before false is
                // returned.
                new MessageOverlayVM(GUIStrings.SignaturePad +": " +GUIStrings.NotConnected, info).Launch();
            }
            return padDetected;
        }
    }
}
