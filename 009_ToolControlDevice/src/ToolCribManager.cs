using GuiShared;

namespace ToolControlDevice
{
    /// <summary>
    /// Pieces of the tool crib manager application.
    /// </summary>
    public static class ToolCribManager
    {
        /// <summary>
        /// The tool crib runs on an ordinary PC, so its setup asks for the serial number straight
        /// away, with no monitor orientation step.
        /// </summary>
        public class NewDeviceSetupToolCrib : AbstractNewDeviceSetupDb
        {
            public NewDeviceSetupToolCrib(IDeviceInfo info) : base(info, new NewDeviceSetupFrameworkBuilder(info))
            {
            }

            protected override void PromptUserToStartNewDeviceProcess()
            {
                PromptUserToEnterNewSerialNumber();
            }
        }
    }
}
