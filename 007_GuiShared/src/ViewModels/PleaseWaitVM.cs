using System;
using System.Threading.Tasks;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    /// <summary>
    /// Shows a wait message while the work runs on a background task, then closes. On success the
    /// finished callback runs; on failure the error is shown when displayError is set, then the
    /// error callback gets the condition code and the cancel callback runs.
    /// </summary>
    public class PleaseWaitVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private readonly Action mWork;
        private readonly ConditionLocations mLocation;
        private readonly Action mFinishedCallback;
        private readonly Action<ConditionCodes> mErrorCallback;
        private readonly Action mCancelCallback;
        private readonly bool mDisplayError;
        private int mStarted;

        public PleaseWaitVM(Action work, string message, IDisplayManagerBase mInfo)
            : this(work, message, mInfo, ConditionLocations.PleaseWaitVM)
        {
        }

        public PleaseWaitVM(Action work, string message, IDisplayManagerBase mInfo, ConditionLocations location, Action finishedCallback = null,
            Action<ConditionCodes> onCancel = null, bool displayError = true, Action cancelCallback = null)
            : base(mInfo)
        {
            mWork = work;
            Message = message;
            mLocation = location;
            mFinishedCallback = finishedCallback;
            mErrorCallback = onCancel;
            mDisplayError = displayError;
            mCancelCallback = cancelCallback;
        }

        public PleaseWaitVM(Action work, string message, IDisplayManagerBase mInfo, ConditionLocations location, Action finishedCallback, bool displayError,
            Action cancelCallback = null)
            : this(work, message, mInfo, location, finishedCallback, null, displayError, cancelCallback)
        {
        }

        public PleaseWaitVM(Action work, string message, IDisplayManagerBase mInfo, Action finishedCallback, Action<ConditionCodes> onCancel)
            : this(work, message, mInfo, ConditionLocations.PleaseWaitVM, finishedCallback, onCancel)
        {
        }

        public string Message { get; }

        /// <summary>
        /// Shows the message with no work behind it; the cover stays until the caller hard cancels
        /// it.
        /// </summary>
        public static AbstractOverlayBaseVM PleaseWaitBackgroundCover(string message, IDisplayManagerBase info)
        {
            var cover = new PleaseWaitVM(null, message, info);
            cover.Launch();
            return cover;
        }

        /// <summary>
        /// Runs the function behind the wait message and blocks the calling thread until it
        /// returns, so it must not be called on the UI thread. A failure gives default(T).
        /// </summary>
        public static T PleaseWaitSynchronous<T>(string message, IDisplayManagerBase info, Func<T> func)
        {
            T result = default;
            using (var doneEvent = new System.Threading.ManualResetEvent(false))
            {
                new PleaseWaitVM(() => result = func(), message, info, ConditionLocations.PleaseWaitVM, () => doneEvent.Set(),
                    null, true, () => doneEvent.Set()).Launch();
                doneEvent.WaitOne();
            }
            return result;
        }

        /// <summary>
        /// The work starts once, on the first activation.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            if (mWork != null && System.Threading.Interlocked.Exchange(ref mStarted, 1) == 0)
            {
                Task.Run(() => RunWork());
            }
        }

        private void RunWork()
        {
            ConditionInfo failure = null;
            try
            {
                mWork();
            }
            catch (ToolControlException tcE)
            {
                Log.Write(tcE);
                failure = tcE.Condition;
            }
            catch (Exception exception)
            {
                failure = new ConditionInfo(ConditionCodes.GENERIC_EXCEPTION, mLocation, exception.Message);
                Log.Write(Log.Type.Error, $"{failure.DevInfo()}: {exception}");
            }

            // The wait message closes before any callback so a callback may open the next overlay.
            FinishType = failure == null ? OverlayFinishTypes.Accept : OverlayFinishTypes.HardCancel;
            OnFinished();

            if (failure == null)
            {
                mFinishedCallback?.Invoke();
                return;
            }

            Action reportFailure = () =>
            {
                mErrorCallback?.Invoke(failure.Condition);
                mCancelCallback?.Invoke();
            };

            if (mDisplayError)
            {
                new ErrorMessageOverlayVM(failure, Info, reportFailure).Launch();
            }
            else
            {
                reportFailure();
            }
        }
    }
}
