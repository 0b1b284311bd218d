// Stand-in for the Topaz Systems SigPlusNET signature pad control (not served here): only the
// members 010 calls. It answers as a connected pad: the tablet is on once switched on and off once
// switched off; nothing is signed on it, so its signature string is only what was set.
using System.Windows.Forms;

namespace Topaz
{
    public class SigPlusNET : Control
    {
        private int mTabletState;
        private string mSigString = string.Empty;

        /// <summary>
        /// Switches the tablet on (1) or off (0).
        /// </summary>
        public void SetTabletState(int state)
        {
            mTabletState = state;
        }

        /// <summary>
        /// 1 when the tablet is on, otherwise 0.
        /// </summary>
        public int GetTabletState()
        {
            return mTabletState;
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
