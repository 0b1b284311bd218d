/*
 * Holds GUI updater managers back instead of running them, until Flush drains them and switches to
 * running each new one straight away. The flag and the queue are shared between callers and
 * guarded by one lock.
 */
using GuiShared.GuiUpdaters;
using System.Collections.Generic;

namespace AdminClient.ServiceInterface
{
    public class AdminServiceCallbacks : GuiShared.ServiceInterface.ServiceCallbacks
    {
        public AdminServiceCallbacks(ToolControlGUI.IDisplayManagerInfo info) : base(info, null, null)
        {
            mDatabaseUpdateQueueIsActive = true;

            mDatabaseUpdateQueue = new Queue<IGuiUpdaterManager>();
        }

        private bool mDatabaseUpdateQueueIsActive;
        private readonly object mQueueLockObject = new object();

        // Updates are held in this queue until Flush is called. Flush applies
        // them in order and then turns the queue off, so later updates are
        // applied directly.
        private readonly Queue<IGuiUpdaterManager> mDatabaseUpdateQueue;
        protected override void ExecuteUpdater(IGuiUpdaterManager manager)
        {
            if (mDatabaseUpdateQueueIsActive)
            {
                lock (mQueueLockObject)
                {
                    // The flag is checked again under the lock because Flush may clear it after
                    // the unlocked check; enqueuing then would leave the manager in a queue nobody
                    // drains.
                    if (mDatabaseUpdateQueueIsActive)
                    {
                        mDatabaseUpdateQueue.Enqueue(manager);
                        return;
                    }
                }
            }

            base.ExecuteUpdater(manager);
        }

        public void Flush()
        {
            IGuiUpdaterManager manager;

            while (true)
            {
                lock (mQueueLockObject)
                {
                    if (mDatabaseUpdateQueue.Count <= 0)
                    {
                        // The flag is cleared inside the same lock as the empty check, so no
                        // update can be queued after the final drain.
                        mDatabaseUpdateQueueIsActive = false;
                        break;
                    }

                    manager = mDatabaseUpdateQueue.Dequeue();
                }

                // This runs outside the lock so updates arriving meanwhile are queued rather than
                // blocked, and a later pass of the loop runs them.
                base.ExecuteUpdater(manager);
            }
        }
    }
}
