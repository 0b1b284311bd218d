using System.Collections.Generic;

namespace ToolControlDevice.Hardware.TorqCheck {
    /// <summary>
    /// Runs the queued selectors one after another on each status update, sending the command the
    /// current one asks for.
    /// </summary>
    internal class AutoSelector {
        private readonly TorqCheck mHardware;
        private readonly Queue<ISelector> mSelectors = new Queue<ISelector>();
        private readonly object mLock = new object();

        public AutoSelector(TorqCheck hardware) {
            mHardware = hardware;
        }

        public void AddSelector(ISelector selector) {
            lock (mLock) {
                mSelectors.Enqueue(selector);
            }
        }

        public void OnCurrentStatusUpdate(CurrentStatus status) {
            BaseCommand command = null;
            lock (mLock) {
                while (mSelectors.Count > 0 && command == null) {
                    var selector = mSelectors.Peek();
                    if (selector.IsActive) {
                        command = selector.GetNextCommand(status);
                    }
                    if (!selector.IsActive) {
                        mSelectors.Dequeue();
                    } else {
                        break;
                    }
                }
            }
            if (command != null) {
                mHardware.SendCommandToDevice(command);
            }
        }
    }
}
