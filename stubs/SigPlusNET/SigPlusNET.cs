// Stand-in for the Topaz Systems SigPlusNET signature pad control (not served here): only the
// members 010 calls. No pad is connected, so the tablet never reports itself on.
using System;

namespace Topaz
{
    public class SigPlusNET : IDisposable
    {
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

        public void Dispose()
        {
        }
    }
}
