// Stand-in for the Topaz Systems SigPlusNET signature pad control (not served here): only the
// members 010 calls. No pad is connected, so the tablet never reports itself on and nothing is
// ever signed on it; the signature string is only what was set.
using System.Windows.Forms;

namespace Topaz
{
    public class SigPlusNET : Control
    {
        private string mSigString = string.Empty;

        /// <summary>
        /// Asks the tablet to switch on (1) or off (0); with no pad nothing answers.
        /// </summary>
        public void SetTabletState(int state)
        {
        }

        /// <summary>
        /// 1 when a pad is on and answering, otherwise 0.
        /// </summary>
        public int GetTabletState()
        {
            return 0;
        }

        /// <summary>
        /// Erases the signature on the pad and in the control.
        /// </summary>
        public void ClearTablet()
        {
            mSigString = string.Empty;
        }

        /// <summary>
        /// The signature in the control, as a string that SetSigString takes back.
        /// </summary>
        public string GetSigString()
        {
            return mSigString;
        }

        /// <summary>
        /// Shows a signature that GetSigString gave.
        /// </summary>
        public void SetSigString(string sigString)
        {
            mSigString = sigString;
        }
    }
}
